using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Windows.Forms;
using CommCore;
using CommRS232;
using DDCore;
using Interfaces;
using Util;

#pragma warning disable 1591

namespace DDSelveZa
{
    internal abstract class RCCU5LogFile : DeviceLogFile
    {
        protected RCCU5LogFile(char prefix, string containerID, byte logType)
            : base(prefix, containerID, logType, 8, true)
        {
            // Default fileversion 
        }

        public bool CreateHeader(ProgressReporter pr,RCCU5Protocol protocol, ushort dataLogFlag)
        {
            DateTime timeStamp;

            string calibrationData = String.Empty;
            string id = String.Empty;
            string softwareVersion = String.Empty;

            pr.SetMessage("Creating header...");

            // ------------------------------------------------------
            // Get the date and time the file was created.
            // ------------------------------------------------------
            if(!protocol.ReadDateTime(out timeStamp))
                return false;
            // The header fields are read in order. Any failed read returns false before the file
            // is written.
            Header.SetDateTime(timeStamp);
            pr.IndicateProgress();

            // ------------------------------------------------------
            // Get the date of the trip start
            // ------------------------------------------------------
            if(!protocol.ReadTripStart(out timeStamp))
                return false;
            Header.SetTripStart(timeStamp);
            pr.IndicateProgress();


            // ------------------------------------------------------
            // Get the correction factors application
            // ------------------------------------------------------
            if (protocol.ReadCorrectionFactor(out CorrectionFactorInfo corr) == false)
                return false;
            Header.SetCorrectionFactorInfo(corr);
            pr.IndicateProgress();


            // ------------------------------------------------------
            // Get software version
            // ------------------------------------------------------
            if(!protocol.ReadSoftwareVersion(out softwareVersion))
                return false;
            Header.SetSoftwareVersion(softwareVersion);
            pr.IndicateProgress();

            // ------------------------------------------------------
            // Extra info. Add extra info here.
            // -------------
            // To keep compatibility with previous generation FW, we must have cor.factor as the very first data in the header
            // ------------------------------------------------------

            calibrationData = "";
            
            // The CoreProbe factor (the fourth one) must be the very first byte for compatibility
            // with previous-generation firmware. 128 marks the probe as absent.
            if (corr.HasProbe(DeviceProbeNames.CoreProbe) == true)
                calibrationData += Convert.ToChar(Header.CorrFactorToByte(corr.GetProbe(DeviceProbeNames.CoreProbe).Value));
            else
                calibrationData += Convert.ToChar(128);


            if (!protocol.ReadControllerID(out id))
                return (false);

            // Make sure that we have at least 16 characters to avoid error in the file parser (PC application).
            calibrationData += id.PadRight(16, Convert.ToChar(0)); 

            pr.IndicateProgress();

            // Add data log flag
            calibrationData += Convert.ToChar((UInt16)(dataLogFlag >> 8) & 0xFF);
            // The data log flag is written high byte first, so 0x1234 becomes 0x12, 0x34.
            calibrationData += Convert.ToChar((UInt16)(dataLogFlag >> 0) & 0xFF);

            pr.IndicateProgress();

            // Insert the calibration values, marking probes that are missing or out of range. The names
            // are the ones ReadCorrectionFactor stores the four factors under, in its order.
            InsertCalibrationValue(corr, DeviceProbeNames.SupplyAir, ref calibrationData);
            InsertCalibrationValue(corr, DeviceProbeNames.ReturnAir, ref calibrationData);
            InsertCalibrationValue(corr, DeviceProbeNames.DefrostProbe, ref calibrationData);
            InsertCalibrationValue(corr, DeviceProbeNames.CoreProbe, ref calibrationData);

            // Make sure we have at least 125 characters to avoid error in the file parser (PC application).
            calibrationData = calibrationData.PadRight(125, Convert.ToChar(0));

            Header.SetExtraInfo(calibrationData);
            
            pr.IndicateProgress();

            return (WriteHeaderToFile());
        }

        private void InsertCalibrationValue(CorrectionFactorInfo corrInfo, DeviceProbeNames name, ref string buffer)
        {
            ValueStates currentState = ValueStates.Valid;

            // Find out the probe exist or not
            if (corrInfo.HasProbe(name) == false)
                currentState = ValueStates.Error;

            // Find out if it's in range or not
            float value = corrInfo.GetProbe(name).Value;        
            // Values outside the open interval (-128, 128) are flagged OutOfRange. This overrides
            // Error, because the check comes second.
            if (value <= -128.0f || value >= 128.0f)
                currentState = ValueStates.OutOfRange;

            byte[] offsettedData = new byte[2] { 0, 0 };
            TempToOffsettetBytes(currentState, value, true, offsettedData, 0);

            buffer += Convert.ToChar(
                offsettedData[0]);
            buffer += Convert.ToChar(
                offsettedData[1]);
        }
    }
}

namespace DDSelveZa
{
    internal sealed class RCCU5FlashLoadProtocol
    {
        #region private members
        private readonly CommChannelBuffer m_txData;
        private readonly CommChannelBuffer m_rxData;
        private readonly Log m_log;
        private RCCU5XModemProtocol m_xModemProtocol;
        private byte[] m_flashBuffer = new byte[128];
        #endregion


        #region constructor
        public RCCU5FlashLoadProtocol()
        {
            m_txData = new CommChannelBuffer(256);
            m_rxData = new CommChannelBuffer(256);
            m_log = LogManager.GetLogger(GetType());
            m_xModemProtocol = new RCCU5XModemProtocol();
        }
        #endregion


        #region Protocol Initialize method
        /// <summary>
        /// Initialize
        /// </summary>
        /// <returns>True if initialization OK, false otherwise.</returns>
        public bool Initialize(CommChannel channel)
        {
            //This protocol MUST run at a baudrate of 115200
            if (channel is RS232CommChannel)
            {
                RS232CommChannel serialChannel = channel as RS232CommChannel;
                // These port settings are applied before the channel is handed to the XModem
                // layer. A channel that is not RS232 is passed on as null.
                serialChannel.BaudRate = 115200;
                serialChannel.Parity = Parity.None;
                serialChannel.StopBits = StopBits.One;
            }

            return m_xModemProtocol.Initialize(channel as RS232CommChannel);
        }
        #endregion


        #region CommRS232FlashLoad
        /// <summary>
        /// Start the FlashLoad
        /// </summary>
        /// <returns></returns>
        public bool StartFlashLoad(ProgressReporter pr, string filename)
        {
            byte blockNumber = 1;
            using(var flashFile = new RCCU5FlashFile(pr, filename))
            {
                // The steps are the start handshake, one per block and the EOT acknowledgement.
                pr.StepCount = 1 +  flashFile.BlockCount + 1;

                // Step 1: Wait for 2 x "C" characters
                if (!m_xModemProtocol.WaitForStartTransfer())
                {
                    m_log.Error("StartFlashLoad", "Controller not in boot load mode (2 x 'C' NOT received).");
                    return (false);
                }
                pr.IncrementStep();

                // Step 2: Write blocks to RAM
                pr.SetMessage("Downloading blocks...");
                // Loop till all blocks have been read
                foreach(DataBlock dataBlock in flashFile)
                {
                    if (!WriteToRAM(blockNumber, dataBlock))
                    {
                        m_log.Error("StartFlashLoad", "Failed to write data block to controller!");
                        return (false);
                    }
                    // blockNumber is a byte and wraps from 255 to 0. A file of more than 255
                    // blocks therefore reuses numbers, starting with 0.
                    blockNumber++;
                    pr.IncrementStep();
                }

                // Step 3:
                if (!m_xModemProtocol.SendEndOfTransmissionMsg())
                {
                    m_log.Error("StartFlashLoad", "Controller hasn't accepted firmware file");
                    return false;
                }
                pr.IncrementStep();

                pr.SetFinalMessage("Flashload complete");
                return true;
            }
        }
        #endregion


        #region WriteToRAM
        private bool WriteToRAM(byte blockNumber, DataBlock dataBlock)
        {
            m_txData.Clear();
            // The block is copied into a fixed 128-byte buffer. Block lengths from RCCU5FlashFile
            // never exceed 128, so the copy always fits.
            dataBlock.m_data.CopyTo(dataBlock.m_offsetIndex, m_flashBuffer, 0, dataBlock.m_length);

            // Only m_length bytes are queued. Stale bytes left in m_flashBuffer from an earlier,
            // longer block are not sent; SendMsg pads with zeros instead.
            m_txData.AddBytes(m_flashBuffer, 0, dataBlock.m_length);

            if (m_xModemProtocol.SendMsg(blockNumber, m_txData))
                return (true);
            
            return (false);
        }
        #endregion 
    }
}

namespace DDSelveZa
{
    public class RCCU5FlashFile : IDisposable, IEnumerable<DataBlock>
    {
        #region Constants
        private const byte MAX_BLOCK_SIZE = 128;
        #endregion

        #region Private variables
        private readonly FileStream m_file;
        private readonly StreamReader m_reader;
        private List<byte> m_data;
        #endregion

        #region Constructor
        public RCCU5FlashFile(ProgressReporter pr, string filename)
        {
            m_file = new FileStream(filename, FileMode.Open, FileAccess.Read);
            m_reader = new StreamReader(m_file);

            LoadData(pr);
        }

        private void LoadData(ProgressReporter pr)
        {
            int currValue = 0;
            int progressCounter = 0;
            m_data = new List<byte>();

            pr.SetMessage("Loading flash data...");
            // The whole file is read into memory byte by byte before any block is sent.
            while ((currValue = m_reader.BaseStream.ReadByte()) != -1)
            {
                m_data.Add((byte)currValue);
                progressCounter++;
                // progressCounter is incremented twice per byte, so progress is indicated about
                // every 50 bytes.
                if (progressCounter++%100 == 0)
                    pr.IndicateProgress();
            }

        }

        public int BlockCount
        {
            // This always adds one block. An exact multiple of 128 bytes reports one more block
            // than the enumerator yields: 256 bytes gives 3 here but 2 blocks. Only the progress
            // step count depends on this value.
            get { return Convert.ToInt32((m_file.Length/MAX_BLOCK_SIZE) + 1); }
        }
        #endregion

        public IEnumerator<DataBlock> GetEnumerator()
        {
            byte currentSendLength = 0;
            int curentDataIndex = 0;

            do
            {
                currentSendLength = MAX_BLOCK_SIZE;
                // The last block takes whatever remains. With 300 bytes the blocks are 128, 128
                // and 44, and the next pass computes 0, which ends the loop.
                if (curentDataIndex + MAX_BLOCK_SIZE >= m_data.Count)
                    currentSendLength = (byte)(m_data.Count - curentDataIndex);

                // The block holds a reference to the shared list plus an offset, not a copy. It is
                // only valid while m_data is alive, that is, before Dispose.
                DataBlock dataBlock = new DataBlock(curentDataIndex, m_data, currentSendLength);

                curentDataIndex += currentSendLength;

                // A zero-length block is never yielded. An empty file therefore yields no blocks,
                // and only EOT is sent.
                if(currentSendLength != 0)
                    yield return dataBlock;
            }
            while (currentSendLength != 0);
            
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
            m_data = null;
            // Closing the reader also closes the underlying FileStream.
            m_reader.Close();    
        }
    }

    public class DataBlock
    {
        public readonly int m_offsetIndex;
        public readonly List<byte> m_data;
        public readonly byte m_length;

        public DataBlock(int offsetIndex, List<byte> data, byte length)
        {
            m_offsetIndex = offsetIndex;
            m_data = data;
            m_length = length;
        }
    }
}

namespace DDSelveZa
{
    internal class RCCU5XModemProtocol
    {
        #region private constants
        private const byte SOH = 0x01;  // Start Of Heading.
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte EOT = 0x04;  // End of transmission
        private const byte NULL = 0x00;

        #endregion
        #region private members
        private readonly CommChannelBuffer m_txTlg;
        private readonly CommChannelBuffer m_rxTlg;
        private readonly CRC16 m_crc16;
        private readonly Log m_log;
        private CommChannel m_channel;
        #endregion


        #region constructor
        public RCCU5XModemProtocol()
        {
            m_txTlg = new CommChannelBuffer(256);
            m_rxTlg = new CommChannelBuffer(256);
            m_crc16 = new CRC16();
            m_log = LogManager.GetLogger(GetType());
        }
        #endregion


        #region Protocol Initialize method
        /// <summary>
        /// Initialize
        /// </summary>
        /// <returns>True if initialization OK, false otherwise.</returns>
        public bool Initialize(CommChannel channel)
        {
            m_channel = channel;
            return (true);
        }
        #endregion
        
        
        public void CleanUp()
        {
        }



        #region SendMsg
        /// <summary>
        /// Send a message to the RCCU5 and wait for the response.
        /// </summary>
        /// <returns>True if the telegram was succesfully sent and a response was received.</returns>
        public bool SendMsg(byte blockNumber, CommChannelBuffer txData)
        {
            // Add protocol header
            m_txTlg.Clear();
            m_txTlg.AddByte(SOH);

            // Add block number
            m_txTlg.AddByte(blockNumber);
            // The ones' complement of the block number follows it. Block 1 gives 0xFE, and block
            // 255 gives 0x00.
            m_txTlg.AddByte((byte)~blockNumber);
         
            // Add tx data if available
            if (txData != null && txData.Count > 0)
            {
                m_txTlg.AddBytes(txData.Bytes, 0, txData.Count);
            }

            // The size of the datablock should be 128 bytes, so if we have some data left we fill with 0
            for (int i = (txData != null ? txData.Count : 0); i < 128; i++)
            {
                m_txTlg.AddByte(0);
            }

            // Add CRC
            m_txTlg.AddUShort((ushort)m_crc16.Calculate_ccitt(m_txTlg.Bytes, 3, m_txTlg.Count - 3));

            // try to send the telegram and wait for ack reply
            if (SendMsgWithACK())
                return (true);

            return (false);
        }

        public bool SendEndOfTransmissionMsg()
        {
            m_txTlg.Clear();
            m_txTlg.AddByte(EOT);

            // try to send the telegram and wait for ack reply
            if (SendMsgWithACK())
                return (true);

            return (false);
        }

        private bool SendMsgWithACK()
        {
            // Try three times to send message
            for (int i = 1; i <= 3; i++)
            {
                m_channel.Write(m_txTlg);

                // Wait for reponse
                if (m_channel.Read(m_rxTlg, 1, 5000))
                {
                    if (m_rxTlg[0] == ACK)
                    {
                        return (true);
                    }
                    else
                    {
                        m_log.Warning("SendMsg", string.Format("Try {0}: Controller did not ACK the block: 0x{1:X2}", i, m_rxTlg[0]));
                    }
                }
                else
                {
                    m_log.Error("SendMsg",
                        string.Format("Timeout reading telegram, txMsgType: 0x{0:X2}", m_txTlg[2]));
                    break;
                }
            }

            return (false);
        }
        #endregion

        #region WaitForStartTransfer
        public bool WaitForStartTransfer()
        {
            int startTick = System.Environment.TickCount;
            int timeToLeft = 20000;
            int wait = 0;
            do
            {
                // Loop until we get "CC" or error or timeout.
                if (wait == 0)
                {
                    if (m_channel.Read(m_rxTlg, 1, timeToLeft))
                    {
                        if (m_rxTlg[0] == 'C')
                            wait = 1;
                        else
                            m_log.Warning("WaitForStartTransfer", string.Format("First byte not 'C': {0}",(char)m_rxTlg[0]));
                    }
                }
                else if (wait == 1)
                {
                    if (m_channel.Read(m_rxTlg, 1, timeToLeft, true))
                    {
                        // The second read is called with an extra true argument and its byte is
                        // checked at index 1. So the first 'C' at index 0 appears to be kept, and
                        // the pair must arrive back to back.
                        if (m_rxTlg[1] == 'C')
                            return (true);

                        // A non-'C' second byte restarts the search from the first 'C'.
                        wait = 0;
                        m_log.Warning("WaitForStartTransfer", string.Format("Second byte not 'C': {0}", (char)m_rxTlg[1]));
                    }
                }
                // The remaining time is recomputed from one start tick, so the whole handshake
                // gets 20 s in total, not 20 s per read.
                timeToLeft = 20000 - (System.Environment.TickCount - startTick);
            } while (timeToLeft > 0);

            return (false);
        }
        #endregion
    }
}
