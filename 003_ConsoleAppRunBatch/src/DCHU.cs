/*
 * Wraps functions exported by a native library that read and write numbered data values. The
 * public methods adapt managed arguments, such as a string or a byte array, to the native
 * signatures. Program uses the integer read and the byte-array settings write.
 */
using System;
using System.Runtime.InteropServices;

namespace ConsoleApp_RunBatch
{
    class DCHU
    {
        [DllImport("InsydeDCHU.dll")]
        private static extern int GetDCHU_Data_Integer(int command, ref int data);

        [DllImport("InsydeDCHU.dll")]
        private static extern int SetDCHU_Data(int command, byte[] buffer);

        [DllImport("InsydeDCHU.dll")]
        private static extern int GetDCHU_Data_Buffer(int command, ref byte buffer);

        [DllImport("InsydeDCHU.dll")]
        public static extern int WriteAppSettings(int page, int offset, int length, ref byte buffer);

        public static int GetDCHU_Data(int command, ref int data)
        {
            return GetDCHU_Data_Integer(command, ref data);
        }

        /// <summary>
        /// The same string is parsed twice: once as the command number and once as the first byte
        /// of a zero-filled 256-byte buffer. For example, "5" sends command 5 with data byte 5.
        /// Values outside 0–255 throw OverflowException from Convert.ToByte, and non-numeric text
        /// throws FormatException.
        /// </summary>
        public static int SetDCHU_Data(string strData)
        {
            int command = Convert.ToInt32(strData);
            byte[] buffer = new byte[256];
            buffer[0] = Convert.ToByte(strData);
            return SetDCHU_Data(command, buffer);
        }

        public static int GetDCHU_Data(int command, ref byte buffer)
        {
            return GetDCHU_Data_Buffer(command, ref buffer);
        }

        /// <summary>
        /// Passing ref buffer[0] gives the native side the address of the array's first element. An
        /// empty array throws IndexOutOfRangeException, and that is caught and returned as 0, the
        /// same as any failure of the native call.
        /// </summary>
        public static int WriteAppSettings(int page, int offset, int length, byte[] buffer)
        {
            int resultVal;
            try
            {
                resultVal = WriteAppSettings(page, offset, length, ref buffer[0]);
            }
            catch
            {
                return 0;
            }
            return resultVal;
        }
    }
}
