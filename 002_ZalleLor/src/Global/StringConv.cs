/*
 * Copies and compares character data between sbyte arrays, byte arrays, char arrays and strings.
 * Each copy takes at most i_uiMaxLength - 1 elements, fewer if the source ends first, and all but
 * CopyCHARToCString then write 0 right after the last copied element, so the destination must hold
 * that count plus one. Casts from char to sbyte or byte keep only the low 8 bits.
 */
using System;

namespace ZalleLor.Global
{
    public static class StringConv
    {
        /// <summary>
        /// Compares only the first min(char length, i_uiMaxLength - 1) elements and ignores
        /// terminators, so chars AB against bytes 65, 66, 67 give true, as does an empty char
        /// array.
        /// </summary>
        public static bool CompareCHARWithTCHARString(sbyte[] i_pszCharString, char[] i_cpszTCharString, uint i_uiMaxLength)
        {
            uint k;
            bool result = true;

            // The limit is unsigned, so 0 wraps to 4294967295 and only the source length bounds
            // the loop; every loop in this class behaves the same.
            for (k = 0; k < i_cpszTCharString.Length && k < i_uiMaxLength - 1; k++)
            {
                if (i_pszCharString[k] != (sbyte)i_cpszTCharString[k])
                {
                    result = false;
                    break;
                }
            }

            return (result);
        }


        public static void CopyCHARToCHAR(sbyte[] o_rpszCharString, sbyte[] i_rpszCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rpszCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_rpszCharString[j] = i_rpszCharString[j];
            }

            // With limit 4 and a five-element source, three elements are copied and index 3
            // receives the terminator.
            o_rpszCharString[j] = 0;
        }


        /// <summary>
        /// A 0 element does not stop the loop; it becomes a '\0' character in the string, and no
        /// terminator is added.
        /// </summary>
        public static void CopyCHARToCString(ref String o_rstrCString, sbyte[] i_rpszCharString, uint i_uiMaxLength)
        {
            uint j;
            o_rstrCString = String.Empty;

            for (j = 0; j < i_rpszCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_rstrCString += ((char)i_rpszCharString[j]).ToString();
            }
        }


        public static void CopyCHARToTCHAR(char[] o_rpszTCharString, sbyte[] i_rpszCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rpszCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                // Converting sbyte to char sign-extends: -23 (0xE9) becomes U+FFE9, not U+00E9.
                o_rpszTCharString[j] = (char)i_rpszCharString[j];
            }

            o_rpszTCharString[j] = (char)0;
        }


        public static void CopyCStringToCHAR(sbyte[] o_rpszCharString, ref String i_rstrCString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rstrCString.Length && j < i_uiMaxLength - 1; j++)
            {
                // U+0141 keeps only its low byte 0x41, the same as 'A'.
                o_rpszCharString[j] = (sbyte)i_rstrCString[(int)j];
            }

            o_rpszCharString[j] = (sbyte)0;
        }


        public static void CopyCStringToTCHAR(char[] o_rpszCharString, ref String i_rstrCString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rstrCString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_rpszCharString[j] = (char)i_rstrCString[(int)j];
            }

            o_rpszCharString[j] = (char)0;
        }


        public static void CopyCStringToUCHAR(byte[] o_rpszCharString, ref String i_rstrCString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rstrCString.Length && j < i_uiMaxLength - 1; j++)
            {
                // The byte cast is unsigned: U+00E9 becomes 233.
                o_rpszCharString[j] = (byte)i_rstrCString[(int)j];
            }

            o_rpszCharString[j] = (byte)0;
        }


        public static void CopyCStringToWCHAR(char[] o_rpszCharString, ref String i_rstrCString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rstrCString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_rpszCharString[j] = i_rstrCString[(int)j];
            }

            o_rpszCharString[j] = (char)0;
        }


        public static void CopyTCHARToCHAR(sbyte[] o_rpszCharString, char[] i_rpszTCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rpszTCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                // Narrows each char to its low 8 bits, the same way CopyCStringToCHAR does.
                o_rpszCharString[j] = (sbyte)i_rpszTCharString[j];
            }

            o_rpszCharString[j] = (sbyte)0;
        }


        public static void CopyTCHARToTCHAR(char[] o_pszCharString, char[] i_cpszTCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_cpszTCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_pszCharString[j] = i_cpszTCharString[j];
            }

            o_pszCharString[j] = (char)0;
        }


        public static void CopyWCHARToCHAR(sbyte[] o_rpszCharString, char[] i_rstrWCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_rstrWCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_rpszCharString[j] = (sbyte)i_rstrWCharString[j];
            }

            o_rpszCharString[j] = (sbyte)0;
        }


        public static void CopyWCHARToTCHAR(char[] o_pszTCharString, char[] i_cpszWCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_cpszWCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_pszTCharString[j] = i_cpszWCharString[j];
            }

            o_pszTCharString[j] = (char)0;
        }


        /// <summary>
        /// No conversion here: chars are copied unchanged, as in CopyTCHARToTCHAR and
        /// CopyWCHARToTCHAR.
        /// </summary>
        public static void CopyWCHARToWCHAR(char[] o_pszWCharString, char[] i_cpszWCharString, uint i_uiMaxLength)
        {
            uint j = 0;

            for (j = 0; j < i_cpszWCharString.Length && j < i_uiMaxLength - 1; j++)
            {
                o_pszWCharString[j] = i_cpszWCharString[j];
            }

            o_pszWCharString[j] = (char)0;
        }
    }
}
