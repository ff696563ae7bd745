using System;
using System.Collections;


namespace JalviBex.Mobile.AntiVirus
{

    internal abstract class EncodedResponseBase : KeyValueResponseBase
    {
        protected static byte[] DecodePayload(byte[] rawMessage)
        {
            // Do some basic validation.
            if (rawMessage.Length <=29)
                return null;

            // The key is the last 28 bytes of the string
            int macStart = rawMessage.Length - 29;

            // Discard the separator byte
            int iStreamStart = macStart + 1;
            byte[] macBuffer = new byte[28];
            // Copy the key
            Array.Copy(rawMessage, iStreamStart, macBuffer, 0, 28);

            string base64 = System.Text.Encoding.ASCII.GetString(macBuffer, 0, 28);
            byte[] calculatedMac = Convert.FromBase64String(base64);

            // Copy the message exluding the key
            byte[] rawData = new byte[macStart];
            Array.Copy(rawMessage, 0, rawData, 0, macStart);

            byte[] XORed = XorWithKey(rawData, calculatedMac);
            if (XORed == null)
                return null;

            return XORed;
        }

        protected static byte[] XorWithKey(byte[] array1, byte[] array2)
        {
            if (array1.Length == 0 || array2.Length == 0)
                return null;

            BitArray ba1 = new BitArray(array1);
            byte[] result = new byte[array1.Length];

            if (array2.Length == array1.Length)
            {
                BitArray ba2 = new BitArray(array2);

                ba1.Xor(ba2).CopyTo(result, 0);
            }
            else
            {
                byte[] ba2Expanded = new byte[array1.Length];

                // In case the second array is longer than first one, cut the second array.
                if (array2.Length > array1.Length)
                {
                    Array.Copy(array2, 0, ba2Expanded, 0, array1.Length);
                }
                else
                {
                    // In case the second array is shorter than the first one, multiple occurances of it.
                    for (int i = 0; i < ba2Expanded.Length; )
                    {
                        int length = Math.Min(array2.Length, ba2Expanded.Length - i);
                        Array.Copy(array2, 0, ba2Expanded, i, length);
                        i += length;
                    }
                }

                BitArray ba2 = new BitArray(ba2Expanded);

                ba1.Xor(ba2).CopyTo(result, 0);
            }

            return result;
        }


    }
}
