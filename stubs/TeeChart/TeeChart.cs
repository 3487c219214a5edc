// Stand-in for the TeeChart charting library for .NET: only the members that
// TenCreator and its run-time scripts use. A template is the chart state in
// .NET binary serialization, this stand-in's own format.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml;

namespace Steema.TeeChart
{
    public class TChart
    {
        private Chart chart = new Chart();

        public Chart Chart
        {
            get { return chart; }
        }

        public Styles.Series this[int index]
        {
            get { return chart.Series[index]; }
        }

        public SeriesCollection Series { get { return chart.Series; } }
        public List<Tools.Tool> Tools { get { return chart.Tools; } }
        public Axes Axes { get { return chart.Axes; } }
        public Title Header { get { return chart.Header; } }
        public Title Footer { get { return chart.Footer; } }
        public Title SubHeader { get { return chart.SubHeader; } }
        public Title SubFooter { get { return chart.SubFooter; } }
        public Legend Legend { get { return chart.Legend; } }
        public Aspect Aspect { get { return chart.Aspect; } }
        public Walls Walls { get { return chart.Walls; } }
        public int Left { get { return chart.Left; } set { chart.Left = value; } }
        public int Top { get { return chart.Top; } set { chart.Top = value; } }
        public Exchange Export { get { return new Exchange(this); } }
        public Exchange Import { get { return new Exchange(this); } }

        internal void Replace(Chart state)
        {
            chart = state;
        }
    }

    [Serializable]
    public class Chart
    {
        public readonly SeriesCollection Series = new SeriesCollection();
        public readonly List<Tools.Tool> Tools = new List<Tools.Tool>();
        public readonly Axes Axes = new Axes();
        public readonly Title Header = new Title();
        public readonly Title Footer = new Title();
        public readonly Title SubHeader = new Title();
        public readonly Title SubFooter = new Title();
        public readonly Legend Legend = new Legend();
        public readonly Aspect Aspect = new Aspect();
        public readonly Walls Walls = new Walls();
        public int Left;
        public int Top;
    }

    // Export and Import of a TChart: both hand on its template.
    public class Exchange
    {
        public readonly Template Template;

        internal Exchange(TChart chart)
        {
            Template = new Template(chart);
        }
    }

    public class Template
    {
        private readonly TChart chart;

        internal Template(TChart chart)
        {
            this.chart = chart;
        }

        public void Save(Stream stream)
        {
            new BinaryFormatter().Serialize(stream, chart.Chart);
        }

        public void Load(Stream stream)
        {
            chart.Replace((Chart)new BinaryFormatter().Deserialize(stream));
        }
    }

    [Serializable]
    public class SeriesCollection
    {
        internal readonly List<Styles.Series> List = new List<Styles.Series>();

        public int Count
        {
            get { return List.Count; }
        }

        public Styles.Series this[int index]
        {
            get { return List[index]; }
        }

        public void Add(Styles.Series series)
        {
            series.Owner = this;
            List.Add(series);
        }

        /// <summary>
        /// In TeeChart, passing true also disposes the removed series; this stub ignores the
        /// argument and only empties the list.
        /// </summary>
        public void Clear(bool dispose)
        {
            List.Clear();
        }
    }

    [Serializable]
    public class ChartFont
    {
        public bool Bold;
        public Color Color = Color.Black;
    }

    [Serializable]
    public class Title
    {
        public String Text = "";
        public bool Visible = true;
        public readonly ChartFont Font = new ChartFont();
    }

    [Serializable]
    public class AxisTitle
    {
        public String Caption = "";
        public readonly ChartFont Font = new ChartFont();
    }

    [Serializable]
    public class Legend
    {
        public bool Visible = true;
    }

    [Serializable]
    public class Aspect
    {
        public bool View3D = true;
        public int Elevation = 345;
        public int Rotation = 345;
        public int Perspective = 15;
        public bool Orthogonal = true;
    }

    [Serializable]
    public class Wall
    {
        public Color Color = Color.White;
        public bool Visible = true;
    }

    [Serializable]
    public class Walls
    {
        public readonly Wall Left = new Wall();
        public readonly Wall Right = new Wall();
        public readonly Wall Bottom = new Wall();
        public readonly Wall Back = new Wall();
    }

    [Serializable]
    public class Axis
    {
        public readonly AxisTitle Title = new AxisTitle();
        public bool Visible = true;
        public bool Horizontal;
        public bool OtherSide;
    }

    [Serializable]
    public class Axes
    {
        public readonly Axis Left = new Axis();
        public readonly Axis Right = new Axis();
        public readonly Axis Top = new Axis();
        public readonly Axis Bottom = new Axis();
        public readonly Axis Depth = new Axis();
        public readonly Axis DepthTop = new Axis();
        public readonly List<Axis> Custom = new List<Axis>();
    }
}

namespace Steema.TeeChart.Styles
{
    public enum TreatNullsStyle
    {
        Ignore
    }

    [Serializable]
    public class Marks
    {
        public bool Visible = true;
    }

    [Serializable]
    public class Series
    {
        internal SeriesCollection Owner;
        public String Title = "";
        public Color Color = Color.Empty;
        public readonly Marks Marks = new Marks();
        public Functions.Function Function;
        public object DataSource;
        public Axis CustomVertAxis;
        public Axis CustomHorizAxis;
        public readonly List<double> XValues = new List<double>();
        public readonly List<double> YValues = new List<double>();
        public readonly List<String> Labels = new List<String>();

        public static void ChangeType(ref Series series, Type type)
        {
            Series changed = (Series)Activator.CreateInstance(type);
            changed.Title = series.Title;
            changed.XValues.AddRange(series.XValues);
            changed.YValues.AddRange(series.YValues);
            changed.Labels.AddRange(series.Labels);
            if (series.Owner != null)
            {
                changed.Owner = series.Owner;
                series.Owner.List[series.Owner.List.IndexOf(series)] = changed;
            }
            series = changed;
        }
    }

    [Serializable]
    public class Line : Series
    {
    }

    [Serializable]
    public class FastLine : Series
    {
    }

    [Serializable]
    public class Bar : Series
    {
    }

    [Serializable]
    public class HorizBar : Series
    {
    }

    [Serializable]
    public class Area : Series
    {
    }

    [Serializable]
    public class Pie : Series
    {
    }

    [Serializable]
    public class Points : Series
    {
    }
}

namespace Steema.TeeChart.Tools
{
    [Serializable]
    public abstract class Tool
    {
        public bool Active = true;
    }

    [Serializable]
    public class CursorTool : Tool
    {
    }

    [Serializable]
    public class Annotation : Tool
    {
        public String Text = "";
    }
}

namespace Steema.TeeChart.Functions
{
    [Serializable]
    public abstract class Function
    {
        public double Period;
    }

    [Serializable]
    public class Add : Function
    {
    }

    [Serializable]
    public class Subtract : Function
    {
    }

    [Serializable]
    public class Multiply : Function
    {
    }

    [Serializable]
    public class Divide : Function
    {
    }

    [Serializable]
    public class High : Function
    {
    }

    [Serializable]
    public class Low : Function
    {
    }

    [Serializable]
    public class Average : Function
    {
    }

    [Serializable]
    public class Cumulative : Function
    {
    }
}

namespace Steema.TeeChart.Data
{
    public class XmlSource
    {
        private readonly Chart chart;

        public XmlSource(Chart chart)
        {
            this.chart = chart;
        }

        // Reads <chart><series title type><point Y X text/>..., points
        // directly in a series or inside its <points> element.
        public void Load(String[] lines)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(String.Join("\n", lines));
            foreach (XmlElement element in document.DocumentElement.SelectNodes("series"))
            {
                Type type = typeof(Styles.Series).Assembly.GetType("Steema.TeeChart.Styles." + element.GetAttribute("type"));
                if (type == null || !type.IsSubclassOf(typeof(Styles.Series)))
                    type = typeof(Styles.Line);
                Styles.Series series = (Styles.Series)Activator.CreateInstance(type);
                series.Title = element.GetAttribute("title");
                foreach (XmlElement point in element.SelectNodes("point|points/point"))
                {
                    String x = point.GetAttribute("X");
                    series.XValues.Add(x.Length == 0 ? series.XValues.Count : Double.Parse(x, CultureInfo.InvariantCulture));
                    series.YValues.Add(Double.Parse(point.GetAttribute("Y"), CultureInfo.InvariantCulture));
                    series.Labels.Add(point.GetAttribute("text"));
                }
                chart.Series.Add(series);
            }
        }
    }
}
