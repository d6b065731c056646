/*
 * Reads a text file as ASCII and returns the decoded bytes of one armored block, picked by
 * zero-based partIndex among its BEGIN/END pairs. Only the lines strictly between that block's
 * markers are joined, and lines outside any block are skipped.
 */
using System.Text;

namespace SelreDex.Crypto
{
    public static class PathExtension
    {
        public static byte[] ReadPemFile(this string filePath, ushort partIndex = 0)
        {
            int part = partIndex + 1;
            var lines = System.IO.File.ReadAllLines(filePath, System.Text.Encoding.ASCII);
            var keys = new StringBuilder((lines.Length - 2 * part) * 64);
            var statuses = new Positions[part];
            int index = 0;
            foreach(var line in lines)
            {
                if(statuses[index] == Positions.None)
                {
                    if(line.StartsWith("-----BEGIN"))
                        statuses[index] = Positions.Start;
                    else continue;
                }
                else if(statuses[index] == Positions.Start)
                {
                    if(line.StartsWith("-----END"))
                    {
                        // An END line moves to the next block's slot, whose status starts as None,
                        // so scanning waits for the next BEGIN. Once the wanted block has closed,
                        // the loop stops; e.g. partIndex 1 skips block 0 and stops at block 1's
                        // END.
                        index++;
                        if(index <= partIndex)
                            continue;
                        else break;
                    }
                    else
                    {
                        if(index == partIndex)
                            keys.Append(line.TrimEnd(new char[]{'\r', '\n'}));
                   }
                }
            }
            return keys.ToString().FromBase64();
        }

        private enum Positions: int
        {
            None  = 0,
            Start = 1,
            End   = 2
        }
    }
}
