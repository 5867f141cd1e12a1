/*
 * Declares an empty Matrix class with only a default constructor.
 */
namespace NXMathTools
{
    public class Matrix
    {
        public Matrix() : base() { }
    }
}
