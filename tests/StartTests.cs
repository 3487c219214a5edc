/*
 * Runs Main on the sample chart and data files as if from the command line, then loads the
 * template file it wrote and checks the two series and their values.
 */
using System;
using System.IO;
using Steema.TeeChart;
using Xunit;

namespace TenCreator.Tests
{
    public class StartTests
    {
        [Fact]
        public void MainWritesTheSamplesAsATemplate()
        {
            // The samples folder is expected four levels above the test output folder.
            String samples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../samples/");
            String ten = Path.GetTempFileName();
            String folder = Directory.GetCurrentDirectory();
            // The working directory is switched to the temp folder for the run and restored in
            // finally, even if Main throws.
            Directory.SetCurrentDirectory(Path.GetTempPath());
            try
            {
                // GetTempFileName has already created an empty file, and Main's File.Create
                // overwrites it.
                Program.Main(new String[] { samples + "chart.tee", samples + "chart.xml", ten });
            }
            finally
            {
                Directory.SetCurrentDirectory(folder);
            }
            TChart chart = new TChart();
            using (FileStream file = File.OpenRead(ten))
            {
                chart.Import.Template.Load(file);
            }
            Assert.Equal(2, chart.Series.Count);
            Assert.IsType<Steema.TeeChart.Styles.Bar>(chart[0]);
            Assert.Equal("Ventas", chart[0].Title);
            Assert.Equal(new double[] { 120, 95.5, 140 }, chart[0].YValues);
            Assert.Equal(new double[] { 100, 110, 118 }, chart[1].YValues);
        }
    }
}
