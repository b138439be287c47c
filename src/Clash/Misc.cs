/*
 * Tests strings for white space and reads white-space separated tokens from a TextReader. Every
 * typed Read overload except the char one calls ReadBuild, which skips leading white space and
 * gathers the next run of non-white-space characters into one static StringBuilder shared by all
 * calls, then converts that text. The overloads return false at end of input, and the int, uint
 * and double ones also return false when the token does not parse; by then the token has already
 * been consumed.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;


namespace Clash
{
    public static class Misc
    {
        /// <summary>
        /// Returns true for an empty string or one of white space only.
        /// </summary>
        public static bool IsWhiteSpace(string str)
        {
            for(int i=0; i<str.Length; i++)
                   if(!char.IsWhiteSpace(str[i]))
                        return false;

              return true;
        }
    }

     public static class StreamIO
     {
        // private methods

        // statics
        static StringBuilder _builder=new StringBuilder();

        // builds substring of white space ended sequence of text
        static bool ReadBuild(TextReader istr)
        {
            _builder.Clear();

            // Peek lets white space be consumed without taking the first token character; -1 marks
            // end of input.
            int cc=istr.Peek();

            while(cc!=-1&&char.IsWhiteSpace((char)cc))
            {
                   istr.Read();
                   cc=istr.Peek();
             }

             // When nothing or only white space is left, the result is false and the builder is
             // empty.
             if(cc==-1)
                 return false;

             // The white space that ends a token stays in the stream; e.g. "  12 ab" yields "12"
             // and leaves " ab" for the next call.
             while(cc!=-1&&!char.IsWhiteSpace((char)cc))
             {
                  cc=istr.Read();

                  _builder.Append((char)cc);

                  cc=istr.Peek();
              }

            return true;
        }

        // public methods
        public static bool Read(TextReader istr, out bool value)
        {
            if(ReadBuild(istr))
            {
                int i=0;

                try
                {
                   // A token that is not an integer, such as "true", throws here. The catch leaves
                   // i at 0, so value becomes false while the method still returns true; any
                   // non-zero integer such as "2" gives true.
                   i=Convert.ToInt32(_builder.ToString());
                }

                catch
                {
                }

                value=(i!=0);

                return true;
            }

            value=false;

            return false;
        }

        public static bool Read(TextReader istr, out int value)
        {
            if(ReadBuild(istr))
            {
                // NumberStyles.Any with the en-US culture also accepts forms such as "1,234" as
                // 1234. A failed parse returns false with value 0.
                if(!int.TryParse(_builder.ToString(),
                                 System.Globalization.NumberStyles.Any,
                                 System.Globalization.CultureInfo.GetCultureInfo("en-US"),
                                out value))
                  return false;

                return true;
            }

            value=0;

            return false;
        }

        public static bool Read(TextReader istr, out uint value)
        {
            if(ReadBuild(istr))
            {
                // Negative tokens such as "-5" do not parse as uint and return false.
                if(!uint.TryParse(_builder.ToString(),
                                  System.Globalization.NumberStyles.Any,
                                  System.Globalization.CultureInfo.GetCultureInfo("en-US"),
                                  out value))
                  return false;

                return true;
            }

            value=0;

            return false;
        }

        public static bool Read(TextReader istr, out double value)
        {
            if(ReadBuild(istr))
            {
                // Fixing the culture to en-US makes "." the decimal separator whatever the device
                // culture, so "2.5" reads as 2.5.
                if(!double.TryParse(_builder.ToString(),
                                    System.Globalization.NumberStyles.Any,
                                    System.Globalization.CultureInfo.GetCultureInfo("en-US"),
                                    out value))
                  return false;

                return true;
            }

            value=0;

            return false;
        }

        public static bool Read(TextReader istr, out string value)
        {
            if(ReadBuild(istr))
            {
                value=_builder.ToString();

                return true;
            }

            // At end of input the string is empty, not null.
            value="";

            return false;
        }

        public static bool Read(TextReader istr, out char    value)
        {
            int cc=istr.Peek();

            while(cc!=-1&&char.IsWhiteSpace((char)cc))
            {
                   istr.Read();

                   cc=istr.Peek();
             }

            cc=istr.Read();

            value=(char)cc;

            if(cc==-1)
                return false;


            return true;
        }
     }
}
