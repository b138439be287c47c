/*
 * Gives callers a single signature for opening a named file as a StreamReader.
 */
using System.IO;

namespace Clash
{
    public delegate StreamReader FileOpener(string file_name);
}
