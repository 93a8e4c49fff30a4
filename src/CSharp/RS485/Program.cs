/*
 * Scans RS485 addresses from 1 up to the second argument on the serial port named by the first
 * argument, and prints each reply with its address. Addresses that stay silent until the 200 ms
 * read timeout are skipped without output.
 */
using System;
using System.IO.Ports;

namespace DR_RS485_Test
{
    class Program
    {
        static void Main(string[] args) // DR_RS485_Test PORT LAST
        {
            SerialPort com = new SerialPort(args[0], 9600);
            com.ReadTimeout = 200;
            com.Open();
            DR485 dr = new DR485(com);
            int last = int.Parse(args[1]);
            for (int address = 1; address <= last; address++)
            {
                dr.Scan((byte)address);
                try
                {
                    byte[] frame = new byte[4];
                    Read(com, frame, 0, 4);
                    // The fourth header byte gives the data length, and the frame is that length
                    // plus six bytes: 0x02 gives eight, leaving four to read.
                    Array.Resize(ref frame, frame[3] + 6);
                    Read(com, frame, 4, frame[3] + 2);
                    if (dr.CheckData(frame))
                        Console.WriteLine(address + ": " + dr.GetDataString(frame));
                    else
                        Console.WriteLine(address + ": Checksum Error");
                }
                catch (TimeoutException) //無回應
                {
                }
            }
            com.Close();
        }
        static void Read(SerialPort com, byte[] frame, int offset, int count)
        {
            // SerialPort.Read can return fewer bytes than asked, so this loops until the count is
            // filled; a timeout propagates to Main.
            while (count > 0)
            {
                int n = com.Read(frame, offset, count);
                offset += n;
                count -= n;
            }
        }
    }
}
