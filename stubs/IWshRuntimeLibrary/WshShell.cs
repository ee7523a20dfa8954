// Stand-in for the Windows Script Host's WshShell and its shortcut object (COM, Windows only).
// CreateShortcut reads a real .lnk file in the Shell Link binary format (MS-SHLLINK); the
// shortcut's Arguments are read from it, and Save writes them back, leaving the rest of the
// file as it was. Only the members the program calls are here.
using System;
using System.IO;
using System.Text;

namespace IWshRuntimeLibrary
{
    public class WshShell
    {
        /// <summary>
        /// Returns an IWshShortcut over the .lnk file; a file that does not exist yet is created
        /// by Save.
        /// </summary>
        public object CreateShortcut(string PathLink)
        {
            return new WshShortcut(PathLink);
        }
    }

    /// <summary>
    /// A .lnk file: header, optional LinkTargetIDList and LinkInfo, then the StringData (name,
    /// relative path, working dir, arguments, icon location, each present when its flag is set),
    /// then the ExtraData blocks.
    /// </summary>
    public class WshShortcut : IWshShortcut
    {
        private const int HeaderSize = 0x4C;
        private const int FlagsOffset = 0x14;
        private const uint HasLinkTargetIdList = 0x01;
        private const uint HasLinkInfo = 0x02;
        private const uint HasArguments = 0x20;
        private const uint IsUnicode = 0x80;
        private static readonly uint[] StringsBeforeArguments = {0x04, 0x08, 0x10};
        private static readonly Guid LinkClsid = new Guid("00021401-0000-0000-C000-000000000046");

        private readonly byte[] _data;
        private readonly uint _flags;
        private readonly int _argumentsStart;
        private readonly int _argumentsEnd;

        public WshShortcut(string fullName)
        {
            FullName = fullName;
            _data = File.Exists(fullName) ? File.ReadAllBytes(fullName) : NewLink();
            _flags = BitConverter.ToUInt32(_data, FlagsOffset);
            var pos = HeaderSize;
            if ((_flags & HasLinkTargetIdList) != 0)
            {
                pos += 2 + BitConverter.ToUInt16(_data, pos);
            }
            if ((_flags & HasLinkInfo) != 0)
            {
                pos += BitConverter.ToInt32(_data, pos);
            }
            foreach (var flag in StringsBeforeArguments)
            {
                if ((_flags & flag) != 0)
                {
                    pos += 2 + BitConverter.ToUInt16(_data, pos) * CharSize;
                }
            }
            _argumentsStart = pos;
            Arguments = String.Empty;
            if ((_flags & HasArguments) != 0)
            {
                var length = BitConverter.ToUInt16(_data, pos) * CharSize;
                Arguments = Encoding.GetString(_data, pos + 2, length);
                pos += 2 + length;
            }
            _argumentsEnd = pos;
        }

        public string FullName { get; private set; }

        public string Arguments { get; set; }

        /// <summary>
        /// Writes the file back with the current Arguments.
        /// </summary>
        public void Save()
        {
            var flags = String.IsNullOrEmpty(Arguments) ? _flags & ~HasArguments : _flags | HasArguments;
            using (var stream = new MemoryStream())
            {
                stream.Write(_data, 0, _argumentsStart);
                if ((flags & HasArguments) != 0)
                {
                    var argumentBytes = Encoding.GetBytes(Arguments);
                    stream.Write(BitConverter.GetBytes((ushort)(argumentBytes.Length / CharSize)), 0, 2);
                    stream.Write(argumentBytes, 0, argumentBytes.Length);
                }
                stream.Write(_data, _argumentsEnd, _data.Length - _argumentsEnd);
                var result = stream.ToArray();
                BitConverter.GetBytes(flags).CopyTo(result, FlagsOffset);
                File.WriteAllBytes(FullName, result);
            }
        }

        private int CharSize
        {
            get { return (_flags & IsUnicode) != 0 ? 2 : 1; }
        }

        private Encoding Encoding
        {
            get { return (_flags & IsUnicode) != 0 ? Encoding.Unicode : Encoding.Default; }
        }

        /// <summary>
        /// An empty Unicode link: the header and the terminal block.
        /// </summary>
        private static byte[] NewLink()
        {
            var data = new byte[HeaderSize + 4];
            BitConverter.GetBytes(HeaderSize).CopyTo(data, 0);
            LinkClsid.ToByteArray().CopyTo(data, 4);
            BitConverter.GetBytes(IsUnicode).CopyTo(data, FlagsOffset);
            BitConverter.GetBytes(1).CopyTo(data, 0x3C);
            return data;
        }
    }
}
