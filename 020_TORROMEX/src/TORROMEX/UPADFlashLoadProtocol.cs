/*
 * Drives a firmware flash load through UPADDataProtocol. It finds a baud rate the device answers
 * at, reads the controller type, and then picks one of two command sequences by the file name
 * ending and that type. Every request is built in the shared m_txData buffer, and replies with
 * data land in m_rxData, so each helper clears m_txData first and reads m_rxData right after its
 * own exchange. Both sequences try to disable the controller, start the load, send each block from
 * m_flashFile, end the load, wait for a restart and search the baud rate again. The sequence for
 * names ending in "20" can also save two global data table records before loading and write them
 * back afterwards.
 */
using System;

using Util;

using DDCore;
using CommCore;

namespace TORROMEX
{
	/// <summary>
	/// Every step sends through the wrapped UPADDataProtocol, which must already have its channel.
	/// </summary>
	internal sealed class UPADFlashLoadProtocol
	{
        public UPADFlashLoadProtocol(UPADDataProtocol dataProtocol)
		{
            m_txData = new CommChannelBuffer(600, false);
            m_rxData = new CommChannelBuffer(600, false);
            m_log = LogManager.GetLogger(GetType()); // once
            m_dataProtocol = dataProtocol;
        }

        // flash file section

        public bool StartFlashLoad(ProgressReporter pr, string fileName)
        {
            // Returns false only when no baud rate gets an answer; otherwise it returns the result
            // of one load sequence or throws. A null fileName fails at the ToUpper call.
            if (AutoBaudRate(pr))
            {
                // Read before the file name is checked, so the request goes out even for a name
                // that is then rejected. An unanswered request yields UnknownOrBootLoadMode, which
                // both branches accept.
                UPADControllerType controllerType = ReadControllerType();

                // Upper-casing makes "app.hex" and "APP.HEX" both match. There is no dot check, so
                // any name ending in these three letters matches.
                if (fileName.ToUpper().EndsWith("HEX"))
                {
                    if (controllerType == UPADControllerType.UPAPlus || controllerType == UPADControllerType.UnknownOrBootLoadMode)
                    {
                        m_flashFile = new UPAPlusFlashFile(pr, fileName);
                        return UPAStartFlashLoad(pr);
                    }
                    else // Hex file but UPD (Distinct PL) connected
                    {
                        m_log.Warning("StartFlashLoad", String.Format("Wrong controller type '{0}' for flash file '{1}'", controllerType, fileName));
                    }
                }
                else if (fileName.EndsWith("20"))
                {
                    if (controllerType == UPADControllerType.UPD || controllerType == UPADControllerType.UnknownOrBootLoadMode)
                    {
                        m_flashFile = new UPDFlashFile(pr, fileName);
                        return UPDStartFlashLoad(pr);
                    }
                    else // 20 file but UPA+ (Distinct PL) connected
                    {
                        m_log.Warning("StartFlashLoad", String.Format("Wrong controller type '{0}' for flash file '{1}'", controllerType, fileName));
                    }
                }

                // Reached for an unrecognised name and also after either wrong-type warning, so a
                // type mismatch ends in this exception too.
                throw new ArgumentException("Invalid flash file name.", "fileName");
            }

            return false;
        }

        // auto baud rate section

        private bool AutoBaudRate(ProgressReporter pr)
        {
            // Tried in this order, stopping at the first rate the device answers at. 110 has no
            // case of its own in ChangeBaudRate and is sent with the default code 0x01.
            int[] baudRates = { 9600, 110, 1200, 4800, 19200 };
            foreach (int baudRate in baudRates)
            {
                pr.SetMessage(String.Format("Trying baud rate {0}...", baudRate), false);
                pr.IndicateProgress();
                System.Threading.Thread.Sleep(50);

                // Moves the local port to the candidate rate first, so the request below goes out
                // at that rate. This call returns true for every channel, so the inner check
                // decides.
                if (m_dataProtocol.ChangeBaudRate(baudRate))
                {
                    // Asks the device to switch to the rate it is already being reached at, with
                    // one try, so a silent rate costs a single exchange before the next candidate.
                    if (ChangeBaudRate(baudRate))
                    {
                        System.Threading.Thread.Sleep(50);

                        m_log.Info("AutoBaudRate", String.Format("Current baud rate {0} baud", baudRate));
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sends command 0x74 with data 0x00, rate code, 0x00, 0x00 and one try, and switches the
        /// local port only on a reply. The request goes out at the old rate and later traffic uses
        /// the new one. Codes are 1200 to 0x00, 4800 to 0x03, 9600 to 0x04, 19200 to 0x05, and any
        /// other value to 0x01. Without a reply, the port keeps its rate and false is returned.
        /// </summary>
        private bool ChangeBaudRate(int baudRate)
        {
            m_txData.Clear();
            m_txData.AddByte(0x00);

            switch (baudRate)
            {
                case 1200:
                    m_txData.AddByte(0x00);
                    break;
                case 4800:
                    m_txData.AddByte(0x03);
                    break;
                case 9600:
                    m_txData.AddByte(0x04);
                    break;
                case 19200:
                    m_txData.AddByte(0x05);
                    break;
                default:
                    m_txData.AddByte(0x01);
                    break;
            }

            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(0x74, m_txData, 4, m_rxData, 1))
            {
                m_log.Info("ChangeBaudRate", String.Format("Baud rate set to {0}", baudRate));

                // Switched only after the reply has been read at the old rate.
                m_dataProtocol.ChangeBaudRate(baudRate);
                return true;
            }

            return false;
        }

        // read controller type section

        public UPADControllerType ReadControllerType()
        {
            m_txData.Clear();
            // Six zero bytes are the request data for command 0x71.
            m_txData.AddBytes(new byte[6]);

            UPADControllerType controllerType = UPADControllerType.UnknownOrBootLoadMode;

            if (m_dataProtocol.SendAndReceiveMsg(0x71, m_txData, 6, m_rxData))
            {
                // Only byte 2 of the six reply bytes is inspected. Any value other than 0x05 or
                // 0x11, like a failed exchange, leaves UnknownOrBootLoadMode.
                switch (m_rxData[2])
                {
                    case 0x05:
                        controllerType = UPADControllerType.UPAPlus;
                        break;
                    case 0x11:
                        controllerType = UPADControllerType.UPD;
                        break;
                }
            }

            m_log.Info("ReadControllerType", "Controller type: " + controllerType.ToString()); // debug info
            
            return controllerType;
        }

        // flash load UPA+ section

        private bool UPAStartFlashLoad(ProgressReporter pr)
        {
            // The using block disposes m_flashFile on every return below, successful or not, so
            // each file object serves one load.
            using(m_flashFile)
            {
                // Disable controller before flashload
                if (UPADisableController() == false)
                {
                    m_log.Error("UPAStartFlashLoad", "Disable controller");
                    return false;
                }

                pr.IndicateProgress();

                // Initial flashload
                if (UPAInitFlashLoad() == false)
                {
                    m_log.Error("UPAStartFlashLoad", "Init flashload failed");
                    return false;
                }

                // Control speed from bootloader
                if (AutoBaudRate(pr) == false)
                {
                    m_log.Error("UPAStartFlashLoad", "Autobaud failed");
                    return false;
                }

                // Follows the second baud search, which runs after the init request. Its result is
                // not checked, so the download proceeds at whatever rate the port is left at.
                ChangeBaudRate(9600);

                pr.SetMessage("Downloading blocks...");

                // Each block gets up to two tries. The first block that still fails ends the load,
                // and later blocks stay unsent.
                foreach (DataBlock block in m_flashFile)
                {
                    // write 64 bytes of data to the flash...
                    if (UPAWriteBlock(block) == false)
                    {
                        m_log.Error("UPAStartFlashLoad", "Failed to write data block to controller!");
                        return false;
                    }

                    pr.IndicateProgress();
                }

                // Send terminate command
                if (UPASendFlashLoadComplete() == false)
                {
                    m_log.Error("UPAStartFlashLoad", "Flashload complete failed");
                    return false;
                }

                pr.IndicateProgress();

                // #ffff:0 jump - bootloader will set controller to defaults and restart app
                pr.SetMessage("Restarting...");
                // Blocks the calling thread for 25 000 ms before the next baud search, with no
                // progress reported meanwhile.
                System.Threading.Thread.Sleep(25000);

                // Control speed from application
                if (AutoBaudRate(pr) == false)
                {
                    m_log.Error("UPAStartFlashLoad", "Autobaud failed");
                    return false;
                }

                ChangeBaudRate(9600);

                pr.SetFinalMessage("Flash load complete.");
                return true;
            }
        }

        /// <summary>
        /// Request data is the 16-bit block address, six zero bytes, then m_length bytes of m_data
        /// from m_offsetIndex. For a 64-byte block that is 2 + 6 + 64 = 72 bytes, and framing adds
        /// two SYNC, one command and two CRC bytes for 77. Command 0x19 expects 16 reply bytes,
        /// which are checked and then discarded since rxData is null.
        /// </summary>
        private bool UPAWriteBlock(DataBlock dataBlock)
        {
            m_txData.Clear();
            m_txData.AddUShort(dataBlock.m_address);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddBytes(dataBlock.m_data, dataBlock.m_offsetIndex, dataBlock.m_length);

            if (m_dataProtocol.SendAndReceiveMsg(0x19, m_txData, 16, null))
            {
                return true;
            }

            return false;
        }

        private bool UPAInitFlashLoad()
        {
            m_txData.Clear();
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x77);			// license key
            m_txData.AddByte(0x77);			// licence key
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved

            // Command 0x09 with these eight bytes; its 16 reply bytes are discarded.
            if (m_dataProtocol.SendAndReceiveMsg(0x09, m_txData, 16, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool UPASendFlashLoadComplete()
        {
            m_txData.Clear();
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            m_txData.AddByte(0x00);			// reserved
            
            // Command 0x29, which UPDSendInitFlashLoad also sends with different data.
            if(m_dataProtocol.SendAndReceiveMsg(0x29, m_txData, 16, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Same command 0x74 as ChangeBaudRate, but with a leading 0x01 where the baud request has
        /// 0x00.
        /// </summary>
        private bool UPADisableController()
        {
            m_txData.Clear();
            m_txData.AddByte(0x01);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x43);
            m_txData.AddByte(0x00);

            if(m_dataProtocol.SendAndReceiveMsg(0x74, m_txData, 4, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        // flash load UPD: PL section

        private bool UPDStartFlashLoad(ProgressReporter pr)
        {
            // Stays null unless the controller disable is answered and the table read runs; its
            // value decides whether the saved records are written back after the load.
            GlobalTabelValues globalTable = null;

            using (m_flashFile)
            {
                // changes baud rate form distinctpl to 19200. if distinct pl is not connected come back to 9600 (default)

                if(ChangeBaudRate(19200) == false)
                {
                    // If 9600 is refused too, the sequence goes on at the rate found by the first
                    // baud search.
                    ChangeBaudRate(9600);
                }

                // Disable controller before flashload
                if (UPDDisableController() == true)
                {
                    // Read global data table
                    if (UPDGlobalDataTableRead(out globalTable) == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Global table read failed");
                        return false;
                    }

                    pr.IndicateProgress();

                    // Initial flashload
                    if (UPDSendInitFlashLoad() == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Init flashload failed");
                        return false;
                    }
                }

                // When the disable request failed, control arrives here directly, skipping the
                // table read and init request. globalTable then stays null, so the write-back
                // below is skipped.
                pr.IndicateProgress();

                pr.SetMessage("Downloading blocks...");

                foreach (DataBlock block in m_flashFile)
                {
                    // write block of data to the flash...
                    if (UPDWriteDataBlock(block) == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Failed to write data block to controller!");
                        return false;
                    }

                    pr.IndicateProgress();
                }

                // Send terminate command
                if (UPDSendFlashLoadComplete() == false)
                {
                    m_log.Error("UPDStartFlashLoad", "Send flashload complete failed");
                    return false;
                }

                pr.IndicateProgress();

                pr.SetMessage("Restarting...");
                // Waits 5000 ms here, against 25 000 ms on the other path, before searching the
                // baud rate again.
                System.Threading.Thread.Sleep(5000);

                // Control speed from application
                if (AutoBaudRate(pr) == false)
                {
                    m_log.Error("UPDStartFlashLoad", "Autobaud failed");
                    return false;
                }

                if(ChangeBaudRate(19200) == false)
                {
                    ChangeBaudRate(9600);
                }

                // Non-null only after a successful table read, since a failed read returns from
                // this method above.
                if (globalTable != null)
                {
                    pr.SetMessage("Disable controller...");

                    // Disable controller before enter factory configuration
                    if (UPDDisableController() == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Disable controller failed");
                        return false;
                    }

                    pr.IndicateProgress();

                    if (UPDEnterFactoryConfigurationMode() == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Enter factory configuration mode failed");
                        return false;
                    }

                    pr.IndicateProgress();

                    // Record 0x80 carries the user revision, GDT bytes and user acronym; record
                    // 0x83 carries the company revision and company acronym. Both go to block 0.
                    if (UPDGlobalDataTableWrite(0x00, 0x80, globalTable) == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Global data table write at 0x80 failed");
                        return false;
                    }

                    pr.IndicateProgress();

                    if (UPDGlobalDataTableWrite(0x00, 0x83, globalTable) == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Global data table write at 0x83 failed");
                        return false;
                    }

                    pr.IndicateProgress();

                    if (UPDTerminateFactoryConfigurationMode() == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Terminate factory configuration mode failed");
                        return false;
                    }

                    pr.IndicateProgress();

                    pr.SetMessage("Exiting configuration mode...");
                    // The same pause and baud search follow the exit from configuration mode as
                    // after the load.
                    System.Threading.Thread.Sleep(5000);

                    //Control speed from application
                    if (AutoBaudRate(pr) == false)
                    {
                        m_log.Error("UPDStartFlashLoad", "Autobaud failed");
                        return false;
                    }

                    if (ChangeBaudRate(19200) == false)
                    {
                        ChangeBaudRate(9600);
                    }
                }

                pr.SetFinalMessage("Flash load complete.");


                return true;
            }
        }

        /// <summary>
        /// Command 0x74 with data 01 6F 00 1E; the four reply bytes are discarded.
        /// </summary>
        private bool UPDDisableController()
        {
            m_txData.Clear();
            m_txData.AddByte(0x01);
            m_txData.AddByte(0x6F);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x1E);

            if (m_dataProtocol.SendAndReceiveMsg(0x74, m_txData, 4, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool UPDEnableController()
        {
            m_txData.Clear();
            m_txData.AddByte(0x01);
            m_txData.AddByte(0x6F);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0xFF);

            if (m_dataProtocol.SendAndReceiveMsg(0x74, m_txData, 4, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The out value is set to an empty object before the request, so callers get a non-null
        /// value even when false is returned. Command 0x35 with eight zero bytes expects 128 reply
        /// bytes in m_rxData, indexed from the first data byte after the echoed command. The user
        /// revision comes from indexes 11 and 12, the company revision from 41 and 42, and
        /// five-byte acronyms from 15 and 45. The GDT bytes are set to 0x00, not taken from the
        /// reply.
        /// </summary>
        private bool UPDGlobalDataTableRead(out GlobalTabelValues globalTable)
        {
            globalTable = new GlobalTabelValues();

            m_txData.Clear();
            m_txData.AddBytes(new byte[8]);

            if (m_dataProtocol.SendAndReceiveMsg(0x35, m_txData, 128, m_rxData))
            {
                byte[] configUserAcronym = m_rxData.GetBytes(15, 5);
                byte[] configCompanyAcronym = m_rxData.GetBytes( 45, 5);

                // Argument order is user revision, company revision, the two acronyms, then the
                // two GDT bytes.
                globalTable = new GlobalTabelValues(m_rxData[11], m_rxData[12], m_rxData[41], m_rxData[42],
                    configUserAcronym, configCompanyAcronym, 0x00, 0x00);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Command 0x29 with eight bytes, of which only bytes 2 and 3 are non-zero;
        /// UPASendFlashLoadComplete sends the same command number with all zeros.
        /// </summary>
        private bool UPDSendInitFlashLoad()
        {
            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(Convert.ToByte('M')); // License key
            m_txData.AddByte(Convert.ToByte('D')); // License key
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(0x29, m_txData, 16, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool UPDSendFlashLoadComplete()
        {
            m_txData.Clear();
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            // Command 0x39 with eight zero bytes, expecting 16 reply bytes.
            if (m_dataProtocol.SendAndReceiveMsg(0x39, m_txData, 16, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Command 0x77 with data 02 DE and two key bytes; UPDTerminateFactoryConfigurationMode
        /// sends the same with 0x03 as the first byte.
        /// </summary>
        private bool UPDEnterFactoryConfigurationMode()
        {
            m_txData.Clear();
            m_txData.AddByte(0x02);
            m_txData.AddByte(0xDE);
            m_txData.AddByte(Convert.ToByte('M')); // License key
            m_txData.AddByte(Convert.ToByte('D')); // License key

            if (m_dataProtocol.SendAndReceiveMsg(0x77, m_txData, 4, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool UPDTerminateFactoryConfigurationMode()
        {
            m_txData.Clear();
            m_txData.AddByte(0x03);
            m_txData.AddByte(0xDE);
            m_txData.AddByte(Convert.ToByte('M')); // License key
            m_txData.AddByte(Convert.ToByte('D')); // License key

            if (m_dataProtocol.SendAndReceiveMsg(0x77, m_txData, 4, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Request data is block number, data ID, nine record bytes, then 0x01, 0x00, 0x00, 14
        /// bytes in all, sent as command 0x36 expecting 14 reply bytes. A null table returns false
        /// without sending; any data ID other than 0x80 or 0x83 throws. Each acronym needs at least
        /// five elements; the parameterless GlobalTabelValues leaves them null, and indexing a null
        /// array throws.
        /// </summary>
        private bool UPDGlobalDataTableWrite(byte blockNumer, byte dataID, GlobalTabelValues globalTable)
        {
            m_txData.Clear();
            m_txData.AddByte(blockNumer);
            m_txData.AddByte(dataID);

            if (globalTable == null)
            {
                return false;
            }
            else if (dataID == 0x80)
            {
                m_txData.AddByte(globalTable.m_LB_CFG_U);
                m_txData.AddByte(globalTable.m_HB_CFG_U);
                m_txData.AddByte(globalTable.m_LB_GDT);
                m_txData.AddByte(globalTable.m_HB_GDT);
                m_txData.AddByte(globalTable.m_CFG_U_Acronym[0]);
                m_txData.AddByte(globalTable.m_CFG_U_Acronym[1]);
                m_txData.AddByte(globalTable.m_CFG_U_Acronym[2]);
                m_txData.AddByte(globalTable.m_CFG_U_Acronym[3]);
                m_txData.AddByte(globalTable.m_CFG_U_Acronym[4]);
            }
            else if (dataID == 0x83)
            {
                m_txData.AddByte(globalTable.m_LB_CFG_C);
                m_txData.AddByte(globalTable.m_HB_CFG_C);
                m_txData.AddByte(0x4D); // Dataref low for config revision
                m_txData.AddByte(0x0A); // Dataref high for config revision
                m_txData.AddByte(globalTable.m_CFG_C_Acronym[0]);
                m_txData.AddByte(globalTable.m_CFG_C_Acronym[1]);
                m_txData.AddByte(globalTable.m_CFG_C_Acronym[2]);
                m_txData.AddByte(globalTable.m_CFG_C_Acronym[3]);
                m_txData.AddByte(globalTable.m_CFG_C_Acronym[4]);
            }
            else
            {
                throw new Exception("GlobalDataTableWrite: Wrong dataID");
            }

            m_txData.AddByte(0x01); // Number of bytes to write
            m_txData.AddByte(0x00);
            m_txData.AddByte(0x00);

            if (m_dataProtocol.SendAndReceiveMsg(0x36, m_txData, 14, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private bool UPDWriteDataBlock(DataBlock dataBlock)
        {
            m_txData.Clear();
            m_txData.AddByte(dataBlock.m_page);
            m_txData.AddByte(dataBlock.m_block);

            // Page 0x10 gets the string "BOOTBL" in the header position where every other page
            // gets six zero bytes.
            if (dataBlock.m_page == 0x10)
            {
                m_txData.AddString("BOOTBL");
            }
            else
            {
                m_txData.AddBytes(new byte[6]);
            }

            // The request is page, block, the six header bytes and the block data, sent as command
            // 0x66 expecting 16 reply bytes.
            m_txData.AddBytes(dataBlock.m_data, dataBlock.m_offsetIndex, dataBlock.m_length);

            if (m_dataProtocol.SendAndReceiveMsg(0x66, m_txData, 16, null))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Shared request buffer; each helper clears it before building its data.
        /// </summary>
        private readonly CommChannelBuffer m_txData;
        /// <summary>
        /// Receives reply data for ReadControllerType and UPDGlobalDataTableRead. Each exchange
        /// passing it clears it first, so it must be read before the next such call.
        /// </summary>
        private readonly CommChannelBuffer m_rxData;
        private readonly Log m_log;

        private readonly UPADDataProtocol m_dataProtocol;
        /// <summary>
        /// Assigned by StartFlashLoad and disposed when the chosen start method leaves its using
        /// block.
        /// </summary>
        private UPADFlashFile m_flashFile;
	}

	/// <summary>
	/// Holds the user and company records read before a load so the write-back can send them after
	/// it. The fields are readonly, but the two acronym arrays are stored by reference, not copied.
	/// </summary>
	internal class GlobalTabelValues
	{
		public readonly byte m_LB_CFG_U;		// User revision number
		public readonly byte m_HB_CFG_U;
		public readonly byte m_LB_CFG_C;		// Company revision number
		public readonly byte m_HB_CFG_C;
		public readonly byte m_LB_GDT;			// Mode for global database interface
		public readonly byte m_HB_GDT;
		public readonly byte[] m_CFG_U_Acronym;	// User acronym
		public readonly byte[] m_CFG_C_Acronym;	// Company acronym

		public GlobalTabelValues(byte LB_CFG_U, byte HB_CFG_U, byte LB_CFG_C, byte HB_CFG_C,
			byte[] CFG_U_Acronym, byte[] CFG_C_Acronym, byte LB_GDT, byte HB_GDT)
		{
			m_LB_CFG_U = LB_CFG_U;
			m_HB_CFG_U = HB_CFG_U;
			m_LB_CFG_C = LB_CFG_C;
			m_HB_CFG_C = HB_CFG_C;
			m_LB_GDT = LB_GDT;
			m_HB_GDT = HB_GDT;

			m_CFG_U_Acronym = CFG_U_Acronym;
			m_CFG_C_Acronym = CFG_C_Acronym;
		}

		/// <summary>
		/// Leaves every byte at zero and both acronym arrays null; UPDGlobalDataTableRead uses it
		/// as the out value before its request is sent.
		/// </summary>
		public GlobalTabelValues()
		{ }
	}
}
