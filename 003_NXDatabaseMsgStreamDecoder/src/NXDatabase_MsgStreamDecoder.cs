/*
 * Decodes UBX-framed bytes. Helper<T> maps byte arrays onto marshalled structs and back.
 * NXDatabase_MsgStreamDecoder_UBX runs a producer task that scans the shared receive buffer
 * dataNMEAMsgs_Rx from idxProducer up to idxRxSerialPort, the index a feeder advances as it
 * writes. The producer walks a state machine over the sync, class, ID, length, payload and
 * checksum bytes. Each frame goes to bcUBX_MessageList, marked by whether its checksum matched,
 * for the consumer task started alongside the producer. Once isDataSourceComplete is set and the
 * producer has caught up, it completes adding and stops.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;

using System.Threading.Tasks;
using NS_NXDataBase;

namespace NXDatabase_MsgStreamDecoder
{
  ///////////////////////////////////////////////////////////////////////////////////////////////
  /// Static Class Helpers
  ///////////////////////////////////////////////////////////////////////////////////////////////
  public class Helper<T> where T : struct
  {
    /// <summary>
    /// Copies a payload that starts after 8 bytes and maps it onto T; a payload shorter than T maps
    /// as if padded with zeros.
    /// </summary>
    public static T BufferToObject(byte[] buffer)
    {
      // The payload length is read little-endian from bytes 2 and 3, and copying starts at offset
      // 8 (headerSize plus 4). For example, buffer[2]=0x10 and buffer[3]=0x00 copy 16 bytes from
      // buffer[8] onward.
      int headerSize = 4;
      int payloadSize = (UInt16)((buffer[3] << 8) + buffer[2]);
      // Sized to the larger of the payload and the struct, so PtrToStructure never reads past the
      // array; any extra bytes stay zero.
      byte[] o_payload = new byte[Math.Max(payloadSize, Marshal.SizeOf(typeof(T)))];
      Buffer.BlockCopy(buffer, headerSize + 4, o_payload, 0, payloadSize);
      // Pinned so the GC cannot move the array while its address is passed to the marshaller; the
      // finally block frees the handle even if marshalling throws.
      var handle = GCHandle.Alloc(o_payload, GCHandleType.Pinned);
      T result = default(T);
      try
      {
        result = (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
      }
      finally
      {
        handle.Free();
      }

      return result;
    }

    /// <summary>
    /// A b shorter than T maps as if padded with zeros to the size of T.
    /// </summary>
    public static T ByteArrayToObject(byte[] b)
    {
      // Array.Resize assigns the local b a new zero-filled copy, so the caller's array is left
      // unchanged.
      if (b.Length < Marshal.SizeOf(typeof(T))) Array.Resize(ref b, Marshal.SizeOf(typeof(T)));
      var handle = System.Runtime.InteropServices.GCHandle.Alloc(b, System.Runtime.InteropServices.GCHandleType.Pinned);
      T stuff;
      stuff = default(T);
      try
      {
        stuff = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
      }
      finally
      {
        handle.Free();
      }
      return stuff;
    }

    /// <summary>
    /// offset is an element index into b; bytes from there shorter than T map as if padded with
    /// zeros.
    /// </summary>
    public static T ByteArrayToObject(byte[] b, int offset)
    {
      // Resizes so that offset plus the struct size fits; for example, a 20-byte b with offset 8
      // and a 16-byte T becomes a 24-byte copy.
      if (b.Length - offset < Marshal.SizeOf(typeof(T))) Array.Resize(ref b, offset + Marshal.SizeOf(typeof(T)));
      var handle = System.Runtime.InteropServices.GCHandle.Alloc(b, System.Runtime.InteropServices.GCHandleType.Pinned);
      T stuff;
      stuff = default(T);
      try
      {
        // UnsafeAddrOfPinnedArrayElement gives the address of element offset inside the pinned
        // array.
        stuff = (T)System.Runtime.InteropServices.Marshal.PtrToStructure(
            System.Runtime.InteropServices.Marshal.UnsafeAddrOfPinnedArrayElement(b, offset), typeof(T));
      }
      finally
      {
        handle.Free();
      }
      return stuff;
    }

    public static byte[] ObjectToByteArray(T t)
    {
      // The result is exactly the marshalled size of T, filled through an unmanaged buffer that
      // the finally block releases.
      var dataSize = System.Runtime.InteropServices.Marshal.SizeOf<T>(t);
      // Pinning would be faster but requires unsafe code.
      var dataPointer = System.Runtime.InteropServices.Marshal.AllocHGlobal(dataSize);
      byte[] result;
      try
      {
        System.Runtime.InteropServices.Marshal.StructureToPtr(t, dataPointer, true);
        result = new byte[dataSize];
        System.Runtime.InteropServices.Marshal.Copy(dataPointer, result, 0, dataSize);
      }
      finally
      {
        System.Runtime.InteropServices.Marshal.FreeHGlobal(dataPointer);
      }
      return result;
    }
  }

  /// <summary>
  /// StreamDecoder_UBX
  /// Support UBX Type Message detect stream and add to Bytes Collection for Consumer to process 
  /// for UBX GNSS Messages
  /// </summary>
  public class NXDatabase_MsgStreamDecoder_UBX : NXDatabase_StreamDecoder_Base
  {
    /// <summary>
    /// Set by StartTasks and cleared when the producer finishes, which ends its loop.
    /// </summary>
    private bool isProducerTaskRunning = false;

    // Start Consumer / Producer Threads
    public override void StartTasks()
    {
      // Set before either task starts so the producer's loop runs on entry.
      isProducerTaskRunning = true;
      taskProducer = Task.Factory.StartNew(() => mxProducerTask_NautilusMsgDecoder());
      taskConsumer = Task.Factory.StartNew(() => mxConsumerTask_UBX_MessageList());
    }

    /// <summary>
    /// UBX_IsCheckSum_Correct(byte[] msgBytes) 
    /// </summary>
    /// <param name="msgBytes"></param>
    /// <returns></returns>
    private bool nxUBX_IsCheckSum_Correct(byte[] msgBytes)
    {
      byte calcCK_A = 0x00;
      byte calcCK_B = 0x00;
      // Sums the class, ID, two length bytes and the payload, starting at index 2, then compares
      // the result with the last two bytes of the array. For a payload of 2 that is 6 bytes,
      // indexes 2 to 7, with the checksum at 8 and 9.
      int checkSumByteCount = (msgBytes[4] + msgBytes[5] * 256) + 4;
      for (int i = 0; i < checkSumByteCount; i++)
      {
        calcCK_A = (byte)(calcCK_A + msgBytes[((i + 2))]);
        // Both running sums wrap at 256 through the byte casts.
        calcCK_B = (byte)(calcCK_B + calcCK_A);
      }
      int idxmsgBytesCK_A = msgBytes.Length - 2;
      int idxmsgBytesCK_B = msgBytes.Length - 1;
      byte cKA = msgBytes[idxmsgBytesCK_A];
      byte cKB = msgBytes[idxmsgBytesCK_B];
      return calcCK_A == cKA && calcCK_B == cKB;
    }
    /// <summary>
    /// Task_Nautilus_DataMessageDecoder
    /// 
    /// </summary>
    private void mxProducerTask_NautilusMsgDecoder()
    {
      int payloadByteCount = 0;
      UInt16 payloadLength = 0x00;
      byte payloadLSB = 0x00;
      byte workingByte = 0x00;

      // Polls without sleeping; when idxProducer equals idxRxSerialPort there is nothing new to
      // read and only the completion check runs.
      while (isProducerTaskRunning == true)
      {
        // if is data for processing
        if (idxProducer != idxRxSerialPort)
        {
          workingByte = dataNMEAMsgs_Rx[idxProducer];
          // Every byte read is appended, including noise before a sync byte; a 0xB5 clears that
          // noise so each frame list begins at its sync byte.
          msgByteList.Add(workingByte);
          if (msgByteSearchState == enByteSearchType.NX_MSG_SYNC_CHAR_0)
          {
            if (workingByte == 0xB5)
            {
              msgByteList.Clear();
              msgByteList.Add(workingByte);
              msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_1;
            }
          }
          else if (msgByteSearchState == enByteSearchType.NX_MSG_SYNC_CHAR_1)
          {
            if (workingByte == 0x6E || workingByte == 0x62)
            {
              msgByteSearchState = enByteSearchType.NX_MSG_CLASS;
            }
            else
            {
              // continue skips the idxProducer increment, so this byte is read again in
              // SYNC_CHAR_0 state and may start a new frame; RemoveAt drops the copy just appended
              // so it is not listed twice.
              msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
              msgByteList.RemoveAt(msgByteList.Count - 1);
              continue;
            }
          }
          else if (msgByteSearchState == enByteSearchType.NX_MSG_CLASS)
          {
            // Only these class bytes move on to the ID state; any other byte restarts the search
            // at that same byte.
            switch (workingByte)
            {
              case 0x01:
              case 0x02:
              case 0x04:
              case 0x05:
              case 0x06:
              case 0x09:
              case 0x0A:
              case 0x0D:
              case 0x13:
              case 0x21:
              case 0x27:
              case 0xA1:
              case 0xA2:
              case 0xBF:
                msgByteSearchState = enByteSearchType.NX_MSG_ID;
                break;

              default:
                msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
                msgByteList.RemoveAt(msgByteList.Count - 1);
                continue;
            }
          }
          else if (msgByteSearchState == enByteSearchType.NX_MSG_ID)
          {
            // Only these ID bytes are accepted. A rejected byte is re-read in SYNC_CHAR_0 state
            // and stays in the list until the next 0xB5 clears it.
            switch (workingByte)
            {
              case 0x00:
              case 0x01:
              case 0x04:
              case 0x07:
              case 0x21:
              case 0x23:
              case 0xAF:
              case 0xD3:
              case 0xD4:
              case 0xD5:
                msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                break;
              case 0xD6:
                msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                break;
              default:
                msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
                continue;
            }
          }
          else if (msgByteSearchState == enByteSearchType.NX_MSG_PAYLOAD_LSB)
          {
            // save LSB Byte
            payloadLSB = workingByte;
            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_MSB;
          }
          else if (msgByteSearchState == enByteSearchType.NX_MSG_PAYLOAD_MSB)
          {
            // The length is little-endian from the two header bytes, so LSB 0x5C and MSB 0x00 give
            // 92; a zero length goes straight to the checksum bytes.
            payloadByteCount = 0;
            // Calc the Payload length
            payloadLength = (UInt16)(workingByte * 256 + payloadLSB);
            // Straight check Payload length Zero;
            if (payloadLength == 0x00)
              msgByteSearchState = enByteSearchType.CHKSUM1;
            else
              msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD;
          }
          else if (msgByteSearchState == enByteSearchType.NX_MSG_PAYLOAD)
          {
            // The post-increment counts payload bytes from 0, so with payloadLength 3 the third
            // byte (count 2) moves the state to CHKSUM1.
            if (payloadByteCount++ >= (payloadLength - 1))
              msgByteSearchState = enByteSearchType.CHKSUM1;
          }
          else if (msgByteSearchState == enByteSearchType.CHKSUM1)
          {
            // CK_A is only stored in the list here; both checksum bytes are checked together once
            // CK_B arrives.
            msgByteSearchState = enByteSearchType.CHKSUM2;
          }
          else if (msgByteSearchState == enByteSearchType.CHKSUM2)
          {
            // build NX_Message_Item
            if (nxUBX_IsCheckSum_Correct(msgByteList.ToArray()))
            {
              // A frame that passes is queued with all its bytes, from sync through checksum, for
              // the consumer task.
              bcUBX_MessageList.TryAdd(new NX_Message_Item()
              {
                msgType = enMsgType.UBX,
                isCheckSumError = false,
                msgBytes = msgByteList.ToArray()
              });
              // Each passing frame, whatever its class and ID, is also mapped from its first byte
              // onto the NAV-PVT struct, zero-padded if shorter; the result is used only in the
              // check below.
              NX_MSG_UBX_NAV_PVT nxpvt = new NX_MSG_UBX_NAV_PVT(Helper<NX_MSG_STRUCT_UBX_NAV_PVT>.ByteArrayToObject(msgByteList.ToArray()));
              if (nxpvt.TOW == 479634100)
              {
                val = nxpvt.TOW;
              }


              // Return FSM back to SYNC_CHAR0
              msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
              // create new Byte buffer  
              msgByteList = new List<byte>();

            }
            else
            {
              // Move idxProduer back to 
              idxProducer -= ((msgByteList.Count - 3));
              // The preceding rewind subtracts Count minus 3 from idxProducer, which points at
              // CK_B. That leaves it at the failed frame's class byte, two past its 0xB5, so the
              // scan resumes inside the rejected bytes. The frame is still queued, marked as a
              // checksum error.
              bcUBX_MessageList.TryAdd(new NX_Message_Item()
              {
                msgType = enMsgType.UBX,
                isCheckSumError = true,
                msgBytes = msgByteList.ToArray()
              });
              msgByteList = new List<byte>();
              msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
              continue;
            }
          }
          // Reached only when no state issued continue; the restart branches re-read the current
          // byte instead.
          idxProducer++;
        }
        // Source Gracefull shutdown 
        // Source is Complete and idxToken == idxRxBuffer
        // All completed exit task
        if (isDataSourceComplete == true && idxProducer == idxRxSerialPort)
        {
          // Complete Adding
          bcUBX_MessageList.CompleteAdding();
          // Completion waits until the feeder has set isDataSourceComplete and every written byte
          // has been scanned; after CompleteAdding, clearing the flag ends the task.
          isProducerTaskRunning = false;
          return;
        }
      }
    }
  }
}
