// Stand-in for Unity's engine: Animator (only the parameter-name hashing World Builder calls). Not Unity's code.
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static uint[] s_Table;

        // A CRC-32 of the UTF-8 name, as Unity's animator hashes are.
        public static int StringToHash(string name)
        {
            if (s_Table == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                    {
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    }
                    table[n] = c;
                }
                s_Table = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? string.Empty))
            {
                crc = s_Table[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }
            return unchecked((int)(crc ^ 0xFFFFFFFFu));
        }
    }
}
