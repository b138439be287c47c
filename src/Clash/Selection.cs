/*
 * Produces random yes/no picks whose chance of yes falls as 1, 1/2, 1/3 and so on with each call,
 * until Reset sets the divisor again; keeping the latest item for which Select returns true while
 * walking n items leaves each item chosen with chance 1/n.
 */
using System;

namespace Clash
{
   public class Selection
   {
      // member data
      private Random _random;

      private double _factor;

      // constructors

      public Selection()
      {
         _random=new Random();

         _factor=1;
      }


      public Selection(int seed)
      {
         _random=new Random(seed);

         _factor=1;
      }

      public Selection(Random random)
      {
         _random=(random!=null)?random:new Random();

         _factor=1;
      }
      // methods
      //
      public void Reset(int factor=1)
      {
         _factor=factor;
      }

      public bool Select()
      {
         // select with probability 1/factor, increasing factor
         double random=_random.NextDouble();

         // Post-increment: with factor 1, the first call always returns true and the next has
         // chance 1/2.
         double probability=1.0/_factor++;

         return (random<probability);
      }
   }
}
