// Stand-in for the parts of the C++ runtime that std.NarrowString calls: the string's assign (from
// characters, and from part of another string) and operator delete. It keeps the layout those
// callers use: characters at offset 0 while the capacity at offset 20 is below 8, the length at
// offset 16. A longer string's characters sit in a heap buffer that offset 0 names by a 32-bit
// handle, since a 64-bit pointer does not fit there.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

static partial class Module1
{
    private static readonly Dictionary<int, IntPtr> m_stringBuffers = new Dictionary<int, IntPtr>();

    private static int m_lastStringBuffer;

    // assign(const char*, size_t)
    internal static unsafe void nw(std.NarrowString* os, sbyte* chars, uint count)
    {
        std.NarrowString.ReleaseBuffer(os);
        byte* target = (byte*)os;
        if (count >= 8u)
        {
            IntPtr buffer = Marshal.AllocHGlobal((int)count + 1);
            m_stringBuffers[++m_lastStringBuffer] = buffer;
            *(int*)os = m_lastStringBuffer;
            *(int*)((byte*)os + 20) = (int)count;
            target = (byte*)buffer;
        }
        Buffer.MemoryCopy(chars, target, count, count);
        target[count] = 0;
        *(int*)((byte*)os + 16) = (int)count;
    }

    // assign(const string&, size_t pos, size_t count): count is cut at the end of the source
    internal static unsafe void mv(std.NarrowString* d, std.NarrowString* i, uint pos, uint count)
    {
        uint size = *(uint*)((byte*)i + 16);
        sbyte* chars = 8u <= *(uint*)((byte*)i + 20) ? (sbyte*)m_stringBuffers[*(int*)i] : (sbyte*)i;
        nw(d, chars + pos, Math.Min(count, size - pos));
    }

    // operator delete
    internal static void delete(int buffer)
    {
        Marshal.FreeHGlobal(m_stringBuffers[buffer]);
        m_stringBuffers.Remove(buffer);
    }
}
