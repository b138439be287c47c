/*
 * Checks that StreamIO.Read pulls whitespace-separated tokens as int, double and string from one
 * reader, across spaces, tabs and line breaks, and returns false once no token is left.
 */
using System.IO;

using Clash;
using Xunit;


namespace Tests
{
   public class ClashTests
   {
      [Fact]
      public void StreamIOReadsTokensAcrossLinesAndStopsAtTheEnd()
      {
         var istr=new StringReader("  12 \n 3.5\t-7\nname\n");

         Assert.True(StreamIO.Read(istr, out int i));
         Assert.Equal(12, i);
         Assert.True(StreamIO.Read(istr, out double d));
         Assert.Equal(3.5, d);
         Assert.True(StreamIO.Read(istr, out int n));
         Assert.Equal(-7, n);
         Assert.True(StreamIO.Read(istr, out string s));
         Assert.Equal("name", s);
         // Only a newline is left after "name", so no token remains and Read gives false.
         Assert.False(StreamIO.Read(istr, out string end));
      }
   }
}
