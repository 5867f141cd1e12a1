/*
 * Splits a byte stream into messages without verifying checksums, queuing each one to
 * bcUBX_MessageList for the consumer task that StartTasks launches next to the producer. The
 * producer reads dataNMEAMsgs_Rx from idxProducer up to idxRxSerialPort, the index the feeder
 * sets, and steps through sync, class, ID, length, payload and checksum states. Most message IDs
 * get a fixed payload length chosen in the ID state, and the header's length bytes are skipped; ID
 * 0x12 is the only ID whose own branch takes the length from the header. When isDataSourceComplete
 * is set and the producer has caught up, it completes adding and returns.
 */
using NS_NXDataBase;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace NXDatabase_MsgStreamDecoder
{
    /// <summary>
    /// Support Nautilus Type Message detect stream and add to Bytes Collection for Consumer to process
    /// </summary>
    public class NXDatabase_StreamDecoder_NX : NXDatabase_StreamDecoder_Base
    {
        /// <summary>
        /// Set by StartTasks; this producer returns on completion without clearing it.
        /// </summary>
        private bool isProducerTaskRunning = false;

        // Start Consumer / Producer Threads
        public override void StartTasks()
        {
            // Set before either task starts so the producer's loop runs on entry; the consumer
            // task reads what the producer queues.
            isProducerTaskRunning = true;
            taskProducer = Task.Factory.StartNew(() => mxProducerTask_DataMsg_IndexerToken_Items_Sync0_Sync1_Class());
            taskConsumer = Task.Factory.StartNew(() => mxConsumerTask_UBX_MessageList());
        }

        /// <summary>
        /// Restricted Producer -- No Validation
        /// </summary>
        private void mxProducerTask_DataMsg_IndexerToken_Items_Sync0_Sync1_Class()
        {
            // payloadLength persists across frames: each fixed-length ID overwrites it, and ID
            // 0x12 replaces it with the header value.
            int payloadByteCount = 0;
            UInt16 payloadLength = 0x00;
            byte payloadLSB = 0x00;
            byte workingByte = 0x00;

            // While Producer is Running
            while (isProducerTaskRunning == true)
            {
                // if is data for processing
                if (idxProducer != idxRxSerialPort)
                {
                    // Polls without sleeping; a byte is read only while the producer is behind
                    // idxRxSerialPort.
                    workingByte = dataNMEAMsgs_Rx[idxProducer];
                    msgByteList.Add(workingByte);
                    if (msgByteSearchState == enByteSearchType.NX_MSG_SYNC_CHAR_0)
                    {
                        // A 0xB5 clears any bytes gathered since the last frame, so the list
                        // starts at the sync byte.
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
                            // continue skips idxProducer++, so this byte is re-read in SYNC_CHAR_0
                            // state and can begin a new frame. It is appended a second time, but
                            // the next 0xB5 clears the list.
                            msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
                            continue;
                        }
                    }
                    else if (msgByteSearchState == enByteSearchType.NX_MSG_CLASS)
                    {
                        // The accepted class bytes include 0xCF and 0xDF besides the UBX decoder's
                        // set; any other byte restarts the search at itself.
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
                                msgByteSearchState = enByteSearchType.NX_MSG_ID;
                                break;

                            case 0xBF:
                                msgByteSearchState = enByteSearchType.NX_MSG_ID;
                                break;

                            case 0xA1:
                            case 0xA2:
                            case 0xCF:
                            case 0xDF:
                                msgByteSearchState = enByteSearchType.NX_MSG_ID;
                                break;

                            default:
                                msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
                                continue;
                        }
                    }
                    else if (msgByteSearchState == enByteSearchType.NX_MSG_ID)
                    {
                        // The ID fixes the payload length, and except for 0x12 the two length
                        // bytes that follow are stored but ignored. For example, ID 0xC0 always
                        // consumes 360 payload bytes, whatever the header says.
                        if (workingByte == 0xC0)
                        {
                            currentMsgID = 0xC0;
                            payloadLength = 360;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x12)
                        {
                            // The length for this ID is read from the header at the MSB step.
                            currentMsgID = 0x12;
                            // Payload length is taken from the message header
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0xBF)
                        {
                            currentMsgID = 0xBF;
                            payloadLength = 16;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0xAF)
                        {
                            // 0xAF records currentMsgID 0x07, the same as ID 0x07, but its payload
                            // is 504 bytes rather than 92.
                            currentMsgID = 0x07;
                            payloadLength = 504;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x07)
                        {
                            currentMsgID = 0x07;
                            payloadLength = 92;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x04)
                        {
                            currentMsgID = 0x04;
                            payloadLength = 18;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x01 || workingByte == 0x00)
                        {
                            // Ack / Nack
                            payloadLength = 2;
                            // This branch and those after it leave currentMsgID as an earlier
                            // frame set it. If that value was 0x12, the MSB step replaces this
                            // fixed length with the header value.
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0xD3 || workingByte == 0xD4)
                        {
                            payloadLength = 504;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0xD5)
                        {
                            payloadLength = 480;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0xD6)
                        {
                            payloadLength = 490;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x21)
                        {
                            payloadLength = 16;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x24)
                        {
                            payloadLength = 8;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x25)
                        {
                            payloadLength = 12;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else if (workingByte == 0x23)
                        {
                            payloadLength = 17;
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_LSB;
                        }
                        else
                        {
                            // Unknown IDs restart the search at this same byte.
                            msgByteSearchState = enByteSearchType.NX_MSG_SYNC_CHAR_0;
                            continue;
                        }
                    }
                    else if (msgByteSearchState == enByteSearchType.NX_MSG_PAYLOAD_LSB)
                    {
                        // save LSB Byte
                        payloadLSB = workingByte;
                        // The LSB is used only when the length comes from the header; with a fixed
                        // length it is simply kept in the frame bytes.
                        msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD_MSB;
                    }
                    else if (msgByteSearchState == enByteSearchType.NX_MSG_PAYLOAD_MSB)
                    {
                        payloadByteCount = 0;
                        // payloadByteCount resets at the start of each payload. Only a header
                        // length of zero skips straight to the checksum bytes, since every fixed
                        // length set above is nonzero.
                        if (currentMsgID == 0x12)
                        {
                            // Calc the Payload length
                            payloadLength = (UInt16)(workingByte * 256 + payloadLSB);
                        }
                        // Straight check Payload length Zero;
                        if (payloadLength == 0x00)
                            msgByteSearchState = enByteSearchType.CHKSUM1;
                        else
                            msgByteSearchState = enByteSearchType.NX_MSG_PAYLOAD;
                    }
                    else if (msgByteSearchState == enByteSearchType.NX_MSG_PAYLOAD)
                    {
                        // The post-increment counts from 0, so with payloadLength 16 the 16th
                        // payload byte (count 15) moves the state to CHKSUM1.
                        if(payloadByteCount++ >= (payloadLength - 1))
                            msgByteSearchState = enByteSearchType.CHKSUM1;
                    }
                    else if (msgByteSearchState == enByteSearchType.CHKSUM1)
                    {
                        // Checksum bytes are appended to the frame but never verified in this
                        // decoder.
                        msgByteSearchState = enByteSearchType.CHKSUM2;
                    }
                    else if (msgByteSearchState == enByteSearchType.CHKSUM2)
                    {
                        // Enque session item 
                        bcUBX_MessageList.TryAdd( new NX_Message_Item()  {
                            msgType = enMsgType.UBX,
                            msgBytes = msgByteList.ToArray()
                        });

                        // Each queued frame, whatever its ID, is also mapped from its first byte
                        // onto the NAV-PVT struct, zero-padded if shorter; the result is used only
                        // in the check below.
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
                    // Every state reaches this increment except those that continue, which re-read
                    // the same byte.
                    idxProducer++;
                }

                // Source Gracefull shutdown 
                // Source is Complete and idxToken == idxRxBuffer
                // All completed exit task
                if (isDataSourceComplete == true && idxProducer == idxRxSerialPort)
                {
                    // Complete Adding
                    bcUBX_MessageList.CompleteAdding();
                    // Exits once the feeder has set isDataSourceComplete and every written byte
                    // has been scanned; a frame cut off by the end of the data is never queued.
                    return;
                }
            }
        }
    }
}
