/*
 * Measures the time spent between paired Start and Stop calls with one Stopwatch that runs from
 * construction. Once at least the interval in milliseconds has passed since the last report, Stop
 * prints the pair rate per second, the average milliseconds per pair and the share of elapsed time
 * spent inside pairs, then clears the counters.
 */
using System;

using System.Diagnostics;


namespace Clash
{
   public class CPUWatch
   {
      // contents
      //
      private string    _message;

      private long      _interval;

      Stopwatch         _watch=new Stopwatch();

      private long      _last_time;

      private long      _cpu_time;

      private long      _cpu_start;

      private int       _count;

      // public methods

      public CPUWatch(string message, long interval=1000)
      {
         _message=message;

         _interval=interval;

         _last_time=0;

         _cpu_time=0;

         _count=0;

         _watch.Start();
      }

      public void Start()
      {
         _cpu_start=_watch.ElapsedMilliseconds;
      }

      public void Stop()
      {
         long now=_watch.ElapsedMilliseconds;

         _cpu_time+=now-_cpu_start;

         _count++;

         long elapsed=now-_last_time;

         if(elapsed>=_interval)
         {

            // E.g. 10 pairs totalling 250 ms over 1000 ms print 10/s 25ms 25%.
            Console.WriteLine("{0} {1}/s {2}ms {3}%",_message,1000*_count/elapsed,_cpu_time/_count,100*_cpu_time/elapsed);

            _count=0;

            _cpu_time=0;

            _last_time=now;
         }
      }
   }
}
