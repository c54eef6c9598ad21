using System;
using System.IO;

namespace Fenromex.SP.Innovator.WebParts.Tests
{
    internal static class Repository
    {
        /// <summary>The checkout's top folder, above tests/bin/...</summary>
        internal static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
    }
}
