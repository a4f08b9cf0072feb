/*
 * P/Invoke declarations for entry points of VpmsDl32.dll, exposed under .NET names that differ
 * from the native ones. Every string is marshalled as a null-terminated ANSI string. LoadSession
 * takes a model file name and returns an int, and each other function takes an int model handle as
 * its first argument.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Rentador.Vpms
{
    class DllImport_NativeMethods
    {
        [DllImport("VpmsDl32.dll", EntryPoint = "loadsession")]
        public static extern int LoadSession([MarshalAs(UnmanagedType.LPStr)] string ModelFileName);

        [DllImport("VpmsDl32.dll", EntryPoint = "setvar")]
        public static extern int SetAttribute(int ModelHandle,
            [MarshalAs(UnmanagedType.LPStr)] string AttributeName, [MarshalAs(UnmanagedType.LPStr)] string AttributeValue);

        /// <summary>
        /// The native side writes into the Result, Message and RefAttributeName buffers; each size
        /// argument should not exceed the capacity the caller gave its StringBuilder before the
        /// call.
        /// </summary>
        [DllImport("VpmsDl32.dll", EntryPoint = "compute")]
        public static extern int Compute(int ModelHandle, [MarshalAs(UnmanagedType.LPStr)] string AttributeName,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Result, int ResultSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Message, int MessageSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder RefAttributeName, int RefAttributeNameSize);

        /// <summary>
        /// Choice differs from Compute only by the extra Context string before the attribute name.
        /// </summary>
        [DllImport("VpmsDl32.dll", EntryPoint = "choice")]
        public static extern int Choice(int ModelHandle, [MarshalAs(UnmanagedType.LPStr)] string Context,
            [MarshalAs(UnmanagedType.LPStr)] string AttributeName,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Result, int ResultSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Message, int MessageSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder RefAttributeName, int RefAttributeNameSize);

        /// <summary>
        /// Available takes no result buffer, only the message and reference attribute buffers.
        /// </summary>
        [DllImport("VpmsDl32.dll", EntryPoint = "available")]
        public static extern int Available(int ModelHandle, [MarshalAs(UnmanagedType.LPStr)] string Context,
            [MarshalAs(UnmanagedType.LPStr)] string AttributeName,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder Message, int MessageSize,
            [MarshalAs(UnmanagedType.LPStr)] StringBuilder RefAttributeName, int RefAttributeNameSize);

        [DllImport("VpmsDl32.dll", EntryPoint = "closesession")]
        public static extern int CloseSession(int ModelHandle);
    }
}
