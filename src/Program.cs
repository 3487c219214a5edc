/*
 * Converts the chart file and XML data named by the first two arguments into a template file named
 * by the third, then prints the converter's log.
 */
using System;
using System.IO;

namespace TenCreator
{
    public class Program
    {
        public static void Main(String[] args)
        {
            if (args.Length < 3)
            {
                Console.WriteLine("TenCreator chart.tee data.xml chart.ten [--pos] [seriesName ...]");
                return;
            }
            TenStreamer streamer = new TenStreamer();
            // Later arguments are optional: exactly "--pos" turns on ChartPos, and anything else
            // is added as a series name, in order.
            for (int i = 3; i < args.Length; i++)
            {
                if (args[i] == "--pos")
                    streamer.ChartPos = true;
                else
                    streamer.AddSeriesName(args[i]);
            }
            Stream template = streamer.ConvertFile(args[0], args[1]);
            // Rewinds so that CopyTo writes the whole template.
            template.Position = 0;
            using (FileStream file = File.Create(args[2]))
            {
                template.CopyTo(file);
            }
            foreach (Object line in streamer.Log)
                Console.WriteLine(line);
        }
    }
}
