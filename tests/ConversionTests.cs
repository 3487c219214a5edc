/*
 * Checks the converter end to end. Each test feeds a chart definition body and XML data through
 * ConvertStream, reloads the resulting stream as a template into a fresh TChart, and asserts on
 * the chart it yields. The shared Data holds two series: A has two points and no X, and B is a Bar
 * with one point inside a points element. This lets the tests see how XML series merge with the
 * definition's objects. Lines that cannot be converted are checked through the streamer's Log.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using Steema.TeeChart;
using Steema.TeeChart.Styles;
using Xunit;

namespace TenCreator.Tests
{
    public class ConversionTests
    {
        /// <summary>
        /// Series A gets X values 0 and 1 from the positions of its points, because they have no X
        /// attribute. Series B's single point carries X 3 and label t.
        /// </summary>
        private const String Data = "<chart><series title=\"A\"><point Y=\"1\"/><point Y=\"2\"/></series>"
            + "<series title=\"B\" type=\"Bar\"><points><point Y=\"5\" X=\"3\" text=\"t\"/></points></series></chart>";

        /// <summary>
        /// xUnit builds a new instance for each test, so ChartPos or Log changes made in one test
        /// do not reach another.
        /// </summary>
        private readonly TenStreamer streamer = new TenStreamer();

        private static Stream Text(String text)
        {
            return new MemoryStream(Encoding.UTF8.GetBytes(text));
        }

        /// <summary>
        /// Rewinds first, whatever position the converter left the stream at, then deserializes it
        /// through Import.Template.Load into a new chart.
        /// </summary>
        private static TChart Load(Stream template)
        {
            template.Position = 0;
            TChart chart = new TChart();
            chart.Import.Template.Load(template);
            return chart;
        }

        /// <summary>
        /// Wraps the body in object TChart ... end, so tests write only the chart's properties and
        /// nested objects. The data defaults to Data.
        /// </summary>
        private TChart Convert(String tee, String data = Data)
        {
            return Load(streamer.ConvertStream(Text("object TChart\n" + tee + "\nend\n"), Text(data)));
        }

        [Fact]
        public void ChartSettings()
        {
            // Quoted pieces joined by #nnn character codes are expected to come out as one string
            // with ñ and CR LF, and Title is expected to land in Header while Foot lands in
            // Footer.
            TChart chart = Convert("Title.Text.Strings = (\n  'Ventas del a'#241'o'#13#10)\nSubTitle.Text.Strings = (\n  'Sub')\nFoot.Font.Color = clRed\n"
                + "SubTitle.Visible = False\nLeftAxis.Title.Caption = 'Euros #1'\nLeftAxis.Title.Font.Style = [fsBold]\n"
                + "BackWall.Color = clBtnFace\nLeftWall.Color = clLtGray\nRightWall.Color = -1\nBottomWall.Color = clNone\n"
                + "View3D = False\nView3DOptions.Elevation = 315\nLegend.Visible = False");
            Assert.Equal("Ventas del a\u00f1o\r\n", chart.Header.Text);
            Assert.Equal(Color.Red, chart.Footer.Font.Color);
            Assert.False(chart.SubHeader.Visible);
            Assert.Equal("Euros #1", chart.Axes.Left.Title.Caption);
            Assert.True(chart.Axes.Left.Title.Font.Bold);
            // Named, negative and none colour values are checked together: clBtnFace, clLtGray, -1
            // and clNone should map to Control, Silver, Black and Transparent.
            Assert.Equal(SystemColors.Control, chart.Walls.Back.Color);
            Assert.Equal(Color.Silver, chart.Walls.Left.Color);
            Assert.Equal(Color.Black, chart.Walls.Right.Color);
            Assert.Equal(Color.Transparent, chart.Walls.Bottom.Color);
            Assert.False(chart.Aspect.View3D);
            Assert.Equal(315, chart.Aspect.Elevation);
            Assert.False(chart.Legend.Visible);
        }

        [Fact]
        public void Series()
        {
            // Three definition objects meet two XML series. By position, A becomes the Bar and B
            // becomes the Points series, each keeping its XML data, while the third object adds an
            // Area series with no data. Series2's Title replaces B's XML title.
            TChart chart = Convert("object Series1: TBarSeries\n  Marks.Visible = False\n  SeriesColor = 16711680\n"
                + "  Data = {\n    0102030405\n    0607}\nend\nobject Series2: TPointSeries\n  SeriesColor = clRed\n  Title = 'Pts'\nend\n"
                + "object Series3: TAreaSeries\nend");
            Assert.Equal(3, chart.Series.Count);
            Assert.IsType<Bar>(chart[0]);
            Assert.Equal("A", chart[0].Title);
            Assert.Equal(new double[] { 1, 2 }, chart[0].YValues);
            // These match the positions XmlSource assigns to points that have no X.
            Assert.Equal(new double[] { 0, 1 }, chart[0].XValues);
            Assert.False(chart[0].Marks.Visible);
            Assert.Equal(Color.FromArgb(0, 0, 255), chart[0].Color);
            Assert.IsType<Points>(chart[1]);
            Assert.Equal(new double[] { 3 }, chart[1].XValues);
            Assert.Equal("t", chart[1].Labels[0]);
            Assert.Equal(Color.Red, chart[1].Color);
            Assert.Equal("Pts", chart[1].Title);
            Assert.IsType<Area>(chart[2]);
        }

        [Fact]
        public void SeriesThatTheLookUpTableCreates()
        {
            // With no XML series at all, each definition object is still expected to yield a
            // series of its class that carries its own properties.
            TChart chart = Convert("object Series1: TPointSeries\n  Marks.Visible = False\n  Title = 'Pts'\nend\n"
                + "object Series2: TBarSeries\n  SeriesColor = clBtnFace\nend", "<chart></chart>");
            Assert.Equal(2, chart.Series.Count);
            Assert.IsType<Points>(chart[0]);
            Assert.False(chart[0].Marks.Visible);
            Assert.Equal("Pts", chart[0].Title);
            Assert.IsType<Bar>(chart[1]);
            Assert.Equal(SystemColors.Control, chart[1].Color);
        }

        [Fact]
        public void CustomAxes()
        {
            // CustomAxes items fill Axes.Custom in order. A series' CustomVertAxis = 0 should
            // refer to that same axis object, which Assert.Same checks.
            TChart chart = Convert("CustomAxes = <\n  item\n    Horizontal = True\n    Title.Caption = 'Extra'\n  end>\n"
                + "object Series1: TLineSeries\n  CustomVertAxis = 0\nend");
            Assert.Single(chart.Axes.Custom);
            Assert.True(chart.Axes.Custom[0].Horizontal);
            Assert.Equal("Extra", chart.Axes.Custom[0].Title.Caption);
            Assert.Same(chart.Axes.Custom[0], chart[0].CustomVertAxis);
        }

        [Fact]
        public void FunctionsAndDataSources()
        {
            String tee = "object Series1: TLineSeries\n  DataSource = {0}\n  object TeeFunction1: TAddTeeFunction\n    Period = 2\n  end\nend\n"
                + "object Series2: TBarSeries\n  DataSource = {1}\n  object TeeFunction2: TCumulative\n  end\nend";
            // Each series names the other as its DataSource, so a reference to a series defined
            // later has to resolve too. The default names Series1 and Series2 stand for indexes 0
            // and 1.
            TChart chart = Convert(String.Format(tee, "Series2", "Series1"));
            Assert.IsType<Steema.TeeChart.Functions.Add>(chart[0].Function);
            Assert.Equal(2, chart[0].Function.Period);
            Assert.IsType<Steema.TeeChart.Functions.Cumulative>(chart[1].Function);
            Assert.Same(chart[1], chart[0].DataSource);
            Assert.Same(chart[0], chart[1].DataSource);

            // After AddSeriesName, the first name stands for index 0 and the second for index 1,
            // and the DataSource references use those names instead of the object names.
            TenStreamer named = new TenStreamer();
            named.AddSeriesName("SeriesSales");
            named.AddSeriesName("SeriesMean");
            tee = "object TChart\n" + String.Format(tee, "SeriesMean", "SeriesSales") + "\nend\n";
            chart = Load(named.ConvertStream(Text(tee), Text(Data)));
            Assert.Same(chart[1], chart[0].DataSource);
            Assert.Same(chart[0], chart[1].DataSource);
        }

        [Fact]
        public void Tools()
        {
            // TMarksTipTool is expected to have no counterpart, so only two tools result and its
            // Style line shows up in the Log.
            TChart chart = Convert("object ChartTool1: TMarksTipTool\n  Style = smsValue\nend\n"
                + "object ChartTool2: TCursorTool\n  Active = False\nend\nobject ChartTool3: TAnnotationTool\n  Text = 'Note'\nend");
            Assert.Equal(2, chart.Tools.Count);
            Assert.False(Assert.IsType<Steema.TeeChart.Tools.CursorTool>(chart.Tools[0]).Active);
            Assert.Equal("Note", Assert.IsType<Steema.TeeChart.Tools.Annotation>(chart.Tools[1]).Text);
            Assert.Contains("Style = smsValue", streamer.Log.ToArray());
        }

        [Fact]
        public void ChartPosition()
        {
            // ChartPos is set before converting so that Left and Top are carried over.
            streamer.ChartPos = true;
            TChart chart = Convert("Left = 8\nTop = 16");
            Assert.Equal(8, chart.Left);
            Assert.Equal(16, chart.Top);
        }

        [Fact]
        public void WhatCannotBeConverted()
        {
            // The XML is left unclosed, so no series is expected, yet the chart's own properties
            // still convert and Width and TabOrder are expected in the Log.
            TChart chart = Convert("Width = 400\nLegend.Visible = False\nTabOrder = 0", "<chart><series>");
            Assert.Equal(0, chart.Series.Count);
            Assert.False(chart.Legend.Visible);
            Assert.Contains("Width = 400", streamer.Log.ToArray());
            Assert.Contains("TabOrder = 0", streamer.Log.ToArray());

            // ConfigureChart takes a single C#-style statement. One it cannot convert gives null,
            // and one it can convert gives a template stream.
            Assert.Null(streamer.ConfigureChart("tChart1.Width = 400;"));
            Assert.True(Load(streamer.ConfigureChart("tChart1.Legend.Visible = true;")).Legend.Visible);
        }
    }
}
