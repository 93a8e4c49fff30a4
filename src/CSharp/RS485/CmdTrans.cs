/*
 * Maps command names to one-byte codes; looking up an unknown name throws KeyNotFoundException
 * from the dictionary.
 */
using System.Collections.Generic;

namespace DR_RS485_Test
{
    class CmdTrans
    {
        // 命令名稱 → 命令位元組
        Dictionary<string, byte> cmdTable = new Dictionary<string, byte>
        {
            { "CIDN", 0x01 }, // 讀取識別
        };
        public byte CmdStringToByte(string cmd)
        {
            return cmdTable[cmd];
        }
    }
}
