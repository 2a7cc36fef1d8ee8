// Stand-in for UnityEngine.Animator (Unity engine): no state machine runs here, so the parameters set on
// it (by name or by hash) are taken and nothing reads them; it keeps its speed and root motion flag.
// StringToHash is a CRC-32 of the name.
using System.Text;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static uint[] crcTable;

        public float speed { get; set; } = 1f;
        public bool applyRootMotion { get; set; }

        public static int StringToHash(string name)
        {
            if (crcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++)
                        c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                crcTable = table;
            }
            uint crc = 0xFFFFFFFFu;
            foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
                crc = crcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            return (int)(crc ^ 0xFFFFFFFFu);
        }

        public void SetFloat(int id, float value) { }
        public void SetInteger(int id, int value) { }

        public void SetBool(string name, bool value) { }
        public void SetBool(int id, bool value) { }

        public void SetTrigger(string name) { }
        public void SetTrigger(int id) { }
    }
}
