/*
 * Builds, checks and decodes byte frames for devices on an RS-485 serial line. Each frame is 0xAB,
 * a destination address, a source address, a length byte, the command and its data, a checksum,
 * and a closing 0x0A. SendData and Scan both fill the checksum through CalculateChecksum.
 * CheckData accepts a received frame only if its byte sum matches that scheme, and GetDataString
 * turns a reply into text according to its command byte.
 */
using System;
using System.IO.Ports;
using System.Collections;

namespace DR_RS485_Test
{
    class DR485
    {
        SerialPort com;
        ArrayList Rs485Data;
        public CmdTrans ct;
        /// <summary>
        /// Scan frame template with length 1, so its checksum sits at index 5 and 0x0A at index 6.
        /// Scan overwrites its command, destination and checksum on each call.
        /// </summary>
        byte[] scan_data = new byte[] { 0xAB, 0x00, 0x00, 0x01, 0x00, 0x00, 0x0A };
        /// <summary>
        /// Placed in the source-address byte of frames built by SendData; 0x00 until OriginalID
        /// sets it.
        /// </summary>
        byte _ID; // 通訊 PC ID
        /// <summary>
        /// Byte offsets within a frame. The checksum and end values match real positions only when
        /// the length byte is 1, so the methods below derive those positions from the length.
        /// </summary>
        private enum DataType
        {
            Header = 0,
            DA = 1,
            SA = 2,
            Len = 3,
            Cmd = 4,
            Dat = 5,
            checksum = 6,
            end = 7,
        };
        public DR485(SerialPort comport) //建構函式
        {
            com = comport;
            ct = new CmdTrans();
            _ID = 0x00;
        }
        public void OriginalID(byte ID)
        {
            _ID = ID;
        }
        public string GetDataString(byte[] data)
        {
            string dat = "";
            int i;
            // The length byte counts the command plus its data, so the data part is one byte
            // shorter.
            int dataLength = data[(byte)DataType.Len] - 1;
            byte cmd = data[(byte)DataType.Cmd];

            if (cmd <= 0x08 || cmd == 0x50)
            {
                i = 0;
                while (i < dataLength)
                {
                    dat += Convert.ToChar(data[i + (byte)DataType.Dat]);
                    i++;
                }
            }
            else if (cmd == 0x40)    //Response OK
                dat += "OK";
            else if (cmd == 0x41)    //Response Error
            {
                if (data[(byte)DataType.Dat] == 0x01)
                    dat += "Range Error";
                else if (data[(byte)DataType.Dat] == 0x03)
                    dat += "Command Error";
            }
            else if ((cmd >= 0x18 && cmd <= 0x1F) || (cmd >= 0x26 && cmd <= 0x2B))
            {
                // Reply data is a 4-byte little-endian integer at bytes 5 to 8, followed by a
                // count of decimal places at byte 9. For example, 0x39,0x30,0,0 with 3 places
                // gives 12345 / 1000 and 12345 % 1000, printed as 12.345.
                int Point = data[9];
                int deno = 1;
                for (i = 0; i < Point; i++)
                    deno *= 10;
                int num = data[5];
                num += data[6] << 8;
                num += data[7] << 16;
                num += data[8] << 24;
                dat += (num / deno).ToString();
                dat = dat + ".";
                dat += (num % deno).ToString().PadLeft(Point, '0');
            }
            else if (cmd >= 0x20 && cmd <= 0x25)
            {
                if (data[(byte)DataType.Dat] == 0x00)
                    dat += "OFF";
                else
                    dat += "ON";
            }
            else if (cmd >= 0x2C && cmd <= 0x2D)
            {
                if (data[(byte)DataType.Dat] == 0x00)
                    dat += "OFF";
                else if (data[(byte)DataType.Dat] == 0x01)
                    dat += "CV";
                else
                    dat += "CC";

            }
            // Commands matched by no branch, and error codes other than 1 and 3, yield an empty
            // string.
            return dat;
        }
        public bool CheckData(byte[] data)
        {
            if (data[data.Length - 1] == 0x0A)
            {
                byte checksum = 0x00;
                for (int i = 0; i < data.Length - 1; i++)
                {
                    checksum += data[i];
                }
                // The checksum byte is the complement of the other bytes' sum, so the sum of every
                // byte before 0x0A wraps to 0xFF.
                if (checksum == 0xFF)
                    return true;
            }
            return false;
        }
        public byte[] SendData(byte ID, byte[] data)
        {
            // The header, two addresses, length, checksum and terminator add six bytes around the
            // payload.
            byte[] sdata = new byte[data.Length + 6];
            sdata[(byte)DataType.Header] = 0xAB;
            sdata[(byte)DataType.DA] = ID;
            sdata[(byte)DataType.SA] = _ID;
            sdata[(byte)DataType.Len] = (byte)data.Length;
            for (int i = 4; i < data.Length + 4; i++)
                sdata[i] = data[i - 4];
            CalculateChecksum(sdata);
            sdata[sdata.Length - 1] = 0x0A;
            return sdata;
        }
        public void Scan(byte address) //掃描
        {
            scan_data[(byte)DataType.Cmd] = ct.CmdStringToByte("CIDN");
            scan_data[(byte)DataType.DA] = address;
            CalculateChecksum(scan_data);
            com.Write(scan_data, 0, scan_data.Length);
        }
        private void CalculateChecksum(byte[] data)
        {
            byte checksum = 0x00;
            int checksumIndex = data[(byte)DataType.Len];
            checksumIndex += 4;
            // Zeroed first so a stale checksum in a reused buffer such as scan_data is not added
            // in; the loop also skips the final terminator byte.
            data[checksumIndex] = 0x00;
            for (int i = 0; i < data.Length - 1; i++)
            {
                checksum += data[i];
            }
            // For example, a sum of 0x34 gives 0xCB, and 0x34 + 0xCB = 0xFF, which CheckData
            // expects.
            data[checksumIndex] = (byte)~checksum;
        }
    }
}
