namespace App.Strings {
    using System.Runtime.InteropServices;
    
    
    [StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
    internal class StringTable {
        internal static byte[] EncodedData;
        internal static string[] StringCache;

        static StringTable() {
            StringCache = new string[27];
            EncodedData = new byte[] {203,157,152,152,157,157,152,157,154,199,193,146,199,194,199,149,148,136,242,237,252,146,136,219,135,138,157,136,129,129,130,214,238,179,176,232,239,238,181,188,231,187,185,179,178,182,181,197,202,243,249,244,200,234,212,242,252,244,220,248,248,255,165,166,171,222,191,218,219,219,191,171,218,212,212,182,163,181,215,208,206,186,203,205,207,184,207,185,192,199,193,182,197,253,177,155,190,174,186,233,162,174,181,168,176,
                227,175,177,178,174,171,171,250,189,183,171,254,176,186,187,161,182,164,241,185,181,190,176,73,95,91,106,91,93,94,72,76,87,115,78,83,85,71,64,105,116,126,109,105,126,110,120,110,121,100,115,22,96,91,71,102,111,84,70,104,105,127,104,118,74,110,89,116,98,98,93,85,93,94,74,91,75,80,92,75,86,66,80,85,86,80,67,47,57,60,1,11,79,5,3,17,23,1,13,10,2,0,69,12,30,10,10,23,16,18,93,29,21,80,59,34,53,84,58,44,45,59,44,58,6,34,21,48,38,38,97,53,50,52,53,53,41,44,42,126,42,44,125,38,60,112,16,35,35,59,22,235,239,136,155,158,157,154,141,205,205,204,216,136,173,231,202,212,207,217,218,
                202,159,201,206,146,210,196,145,223,217,210,218,202,225,252,235,249,224,254,225,230,173,227,238,235,167,226,234,232,187,245,246,236,250,188,252,225,224,249,226,226,246,250,246,143,197,162,189,172,207,163,139,132,144,133,149,175,137,188,151,159,157,242,182,152,153,143,152,134,186,158,169,132,146,146,213,163,184,232,165,167,172,169,163,177,166,164,239,204,136,162,163,169,190,172,144,176,135,174,184,180,243,164,184,187,178,244,185,67,70,65,93,75,75,12,91,71,81,83,72,73,73,4,82,83,87,84,25,91,71,
                76,84,64,86,16,88,88,23,20,81,107,114,32,122,39,33,6,66,100,101,115,100,114,78,106,93,104,126,126,57,124,102,60,87,70,81,48,70,121,101,120,113,70,75,31,30,25,65,6,25,0,20,15,19,10,3,74,6,21,22,84,89,23,12,92,15,7,29,30,24,24,16,84,28,36,107,60,59,39,46,32,109,47,44,36,36,104,8,2,3,9,30,12,1,18,22,18,24,88,28,54,55,37,50,32,28,
                196,243,218,204,200,149,140,249,205,131,207,199,192,212,193,209,154,214,215,203,219,159,210,216,193,199,213,213,150,216,214,223,239,232,252,250,174,255,233,255,162,194,245,245,233,196,197,193,186,232,253,234,237,246,243,243,178,242,176,253,255,244,241,251,153,142,200,128,157,207,130,136,135,135,133,133,200,237,238,160,136,137,151,139,196,223,192,220,204,211,181,131,132,152,134,213,162,170,184,185,171,161,191,247,226,227,188,225,204,205,134,188,150,186,161,188,172,255,172,175,189,163,181,163,162,190,177,166,10,21,22,23,14,
                83,28
            };
            for (int i = 0; i < EncodedData.Length; i++) {
                EncodedData[i] = (byte) (EncodedData[i] ^ i ^ 170);
            }
        }

        public static string LookupString0() {
            return StringCache[0] ?? DecodeString(0, 0, 18);
        }
        
        public static string LookupString1() {
            return StringCache[1] ?? DecodeString(1, 18, 25);
        }
        
        public static string LookupString2() {
            return StringCache[2] ?? DecodeString(2, 43, 19);
        }
        
        public static string LookupString3() {
            return StringCache[3] ?? DecodeString(3, 62, 31);
        }
        
        public static string LookupString4() {
            return StringCache[4] ?? DecodeString(4, 93, 38);
        }
        
        public static string LookupString5() {
            return StringCache[5] ?? DecodeString(5, 131, 7);
        }
        
        public static string LookupString6() {
            return StringCache[6] ?? DecodeString(6, 138, 6);
        }
        
        public static string LookupString7() {
            return StringCache[7] ?? DecodeString(7, 144, 31);
        }
        
        public static string LookupString8() {
            return StringCache[8] ?? DecodeString(8, 175, 12);
        }
        
        public static string LookupString9() {
            return StringCache[9] ?? DecodeString(9, 187, 7);
        }
        
        public static string LookupString10() {
            return StringCache[10] ?? DecodeString(10, 194, 128);
        }
        
        public static string LookupString11() {
            return StringCache[11] ?? DecodeString(11, 322, 16);
        }
        
        public static string LookupString12() {
            return StringCache[12] ?? DecodeString(12, 338, 26);
        }
        
        public static string LookupString13() {
            return StringCache[13] ?? DecodeString(13, 364, 50);
        }
        
        public static string LookupString14() {
            return StringCache[14] ?? DecodeString(14, 414, 8);
        }
        
        public static string LookupString15() {
            return StringCache[15] ?? DecodeString(15, 422, 71);
        }
        
        public static string LookupString16() {
            return StringCache[16] ?? DecodeString(16, 493, 6);
        }
        
        public static string LookupString17() {
            return StringCache[17] ?? DecodeString(17, 499, 5);
        }
        
        public static string LookupString18() {
            return StringCache[18] ?? DecodeString(18, 504, 0);
        }
        
        public static string LookupString19() {
            return StringCache[19] ?? DecodeString(19, 504, 86);
        }
        
        public static string LookupString20() {
            return StringCache[20] ?? DecodeString(20, 590, 8);
        }
        
        public static string LookupString21() {
            return StringCache[21] ?? DecodeString(21, 598, 19);
        }
        
        public static string LookupString22() {
            return StringCache[22] ?? DecodeString(22, 617, 3);
        }
        
        public static string LookupString23() {
            return StringCache[23] ?? DecodeString(23, 620, 1);
        }
        
        public static string LookupString24() {
            return StringCache[24] ?? DecodeString(24, 621, 24);
        }
        
        public static string LookupString25() {
            return StringCache[25] ?? DecodeString(25, 645, 1);
        }
        
        public static string LookupString26() {
            return StringCache[26] ?? DecodeString(26, 646, 1);
        }

        private static string DecodeString(int index, int start, int length) {
            string value = System.Text.Encoding.UTF8.GetString(EncodedData, start, length);
            StringCache[index] = value;
            return value;
        }
    }
}
