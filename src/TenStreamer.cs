/*
 * Converts a line-based text chart description plus a data file into a TeeChart template stream.
 * ConvertStream first loads series data into an internal TChart through XmlSource, then reads the
 * description line by line. It renames axis, wall, title and function words, and it tracks which
 * object the following lines belong to in CurrentObject, ParentObject and the per-kind indexes.
 * "object" lines create series, tools, functions or custom axes by reflection on the TeeChart
 * assembly. A property line is turned into one C# statement and compiled in memory between a fixed
 * header and footer that load and re-save the chart template, and the script's output replaces the
 * chart; lines that neither this route nor the Equivalences.txt lookup can apply go to Log.
 */
using System;
using System.Collections;
using System.Text;
using Steema.TeeChart;
using System.IO;

namespace TenCreator
{
    /// <summary>
    /// ConvertStream does not reset SeriesIndex, ToolIndex, AxisIndex, CurrentObject or
    /// ParentObject, so a second conversion on the same instance starts from the state the first
    /// one left.
    /// </summary>
    public class TenStreamer
    {
        /// <summary>
        /// The working chart that every step modifies; its template is saved before each script run
        /// and reloaded from the script's output.
        /// </summary>
        TChart chart;
        /// <summary>
        /// "TChart" until the first plain property line, then "tChart1". CheckObject sets it to
        /// "Series", "Tool", "Function", "CustomAxes" or "Axis" on object lines, and to "" for
        /// property lines under such an object; AddElementToChart switches on it.
        /// </summary>
        private String CurrentObject = "TChart";
        /// <summary>
        /// Full class token of the last object line, leading character included, used to retry the
        /// lookup table when changing a series style fails.
        /// </summary>
        private String OriginalObject;
        /// <summary>
        /// Kind of the most recently created object; property lines reaching the default branch are
        /// prefixed according to it.
        /// </summary>
        private String ParentObject;
        /// <summary>
        /// -1 means no series yet; each series object line increments it, so the first series is
        /// index 0.
        /// </summary>
        private int SeriesIndex = -1;
        private int ToolIndex = -1;
        private int AxisIndex = -1;
        private StringBuilder codeHeader;
        private StringBuilder codeFooter;
        private System.CodeDom.Compiler.CompilerParameters compilerParams;
        private System.Collections.Hashtable equivalencesHash;
        private StringBuilder codeText1;
        private MemoryStream stream;
        /// <summary>
        /// Returned by the script runner on any failure; the generated script returns 1 on success.
        /// </summary>
        private const int NoOrErrorRetValue = -1;
        private const String PlainAssignment = @"^\w+(\.\w+|\[\d+\])*\s*=\s*(-?\d+(\.\d+)?(E[+-]?\d+)?|""([^""\\]|\\u[0-9a-f]{4})*""|\w+(\.\w+|\[\d+\])*|System\.Drawing\.Color\.FromArgb\(\d+, \d+, \d+\))$";
        public Steema.TeeChart.Styles.TreatNullsStyle NullStyle;
        /// <summary>
        /// When true, Left and Top lines at the start of the chart section set the chart position
        /// directly instead of going through a script.
        /// </summary>
        public bool ChartPos;
        /// <summary>
        /// Collects lines that could not be applied and data-load error messages.
        /// </summary>
        public ArrayList Log;
        /// <summary>
        /// Names supplied through AddSeriesName, matched by position to series indexes in
        /// ParseSeriesName; when empty, the names default to "Series1", "Series2" and so on.
        /// </summary>
        ArrayList SeriesNames;

        public TenStreamer()
        {
            // Reads Equivalences.txt at construction; if the file is found in neither searched
            // folder, the StreamReader constructor throws and the instance is never created.
            CreateHashTable();
            InitializeCompilerParameters();
            InitializeCode();
            chart = new TChart();
            ChartPos = false;
            NullStyle = new Steema.TeeChart.Styles.TreatNullsStyle();
            Log = new ArrayList();
            SeriesNames = new ArrayList();

            CurrentObject = "TChart";
            ParentObject = "";
            SeriesIndex = -1;
            ToolIndex = -1;
            AxisIndex = -1;
        }

        /// <summary>
        /// Both streams are rewound to position 0, so the caller's stream positions don't matter.
        /// Every line that raised an exception or was rejected ends up in Log, and the saved
        /// template is returned regardless.
        /// </summary>
        public Stream ConvertStream(Stream textChart, Stream dataFile)
        {
            // Data is loaded first so that series already exist; AddElementToChart then changes
            // the style of an existing series instead of adding a new one while chart.Series.Count
            // exceeds SeriesIndex.
            ImportData(dataFile);

            textChart.Position = 0;
            StreamReader reader = new StreamReader(textChart);

            try
            {
                // This first line is only a placeholder and is never parsed; the loop overwrites
                // it with its own first ReadLine.
                String line = reader.ReadLine();
                bool data = false;
                while (!reader.EndOfStream)
                {
                    try
                    {
                        line = reader.ReadLine();
                        // Point blocks ("Data = {" or "Marks.Items = {") are skipped because point
                        // values come from the data file. The inner loop consumes lines up to the
                        // closing one and then reads the line after it; a block that opens and
                        // closes on one line makes CheckData return false, and that line is
                        // dropped.
                        data = CheckData(line, data);
                        while (data)
                        {
                            line = reader.ReadLine();
                            data = CheckData(line, data);
                            if (!data)
                                line = reader.ReadLine();
                        }
                        if (!data && line.Contains("Data = {"))
                            line = reader.ReadLine();
                        // The rewrites run in a fixed order before the line is applied: axis
                        // names, wall names, then the multi-line chart title (which may read the
                        // next line), then the function suffix.
                        CheckDefaultAxes(ref line);
                        ParseWalls(ref line);
                        CheckChartTitle(ref line, reader);
                        CheckFunctions(ref line, reader);
                        // A line is first applied as written; if that fails it is translated
                        // through the lookup table, and only if both fail is it logged.
                        bool added = AddElement(line);
                        if (!added)
                        {
                            added = AddElementFromLookUpTable(line);
                            if (!added)
                                Log.Add(line);
                        }
                    }
                    catch (Exception)
                    {
                        // An exception while handling one line logs that line and the loop moves
                        // on to the next.
                        Log.Add(line);
                    }
                }
            }
            catch (Exception)
            {
            }

            // The chart is saved even when reading stopped early on an exception, so a partial
            // conversion is still returned.
            MemoryStream outStream = new MemoryStream();
            chart.Export.Template.Save(outStream);
            return outStream;
        }

        /// <summary>
        /// Both files are opened read-only and closed after conversion; the returned MemoryStream
        /// is independent of them and stays usable.
        /// </summary>
        public Stream ConvertFile(String textChartFile, String dataFile)
        {
            using (Stream textChart = File.OpenRead(textChartFile))
            using (Stream data = File.OpenRead(dataFile))
                return ConvertStream(textChart, data);
        }

        /// <summary>
        /// Reads the whole data file into a string array, one entry per line, and hands it to
        /// XmlSource.
        /// </summary>
        private void ImportData(Stream dataFile)
        {
            dataFile.Position = 0;
            StreamReader data = new StreamReader(dataFile);
            ArrayList dataContent = new ArrayList();
            dataContent.Add(data.ReadLine());
            while (!data.EndOfStream)
                dataContent.Add(data.ReadLine());
            int size = dataContent.Count;
            String[] content = new string[size];
            for (int i = 0; i < size; i++)
            {
                content[i] = dataContent[i].ToString();
            }

            // Existing series are removed so that the chart's series come only from the data file.
            chart.Series.Clear(true);
            Steema.TeeChart.Data.XmlSource src = new Steema.TeeChart.Data.XmlSource(chart.Chart);
            try
            {
                // Load errors are logged rather than thrown, so conversion continues with whatever
                // series did load.
                src.Load(content);
            }
            catch (Exception e)
            {
                Log.Add(e.Message);
            }
        }

        /// <summary>
        /// Must be called before ConvertStream, once per series and in series order, for
        /// ParseSeriesName to map names to indexes.
        /// </summary>
        public void AddSeriesName(String name)
        {
            SeriesNames.Add(name);
        }
        
        #region Decoding
        /// <summary>
        /// Fallback translation through Equivalences.txt, tried in three stages: the whole line
        /// (only the class token for object lines), then "property = value" with both sides
        /// translated, then with either side translated. For example, if the table maps "Foo" to
        /// "Bar" but has no entry for "3", the line "Foo = 3" fails the second stage and becomes
        /// "Bar=3" in the third.
        /// </summary>
        private bool AddElementFromLookUpTable(String line)
        {
            line = line.Trim();
            // Called for its side effect of updating CurrentObject and OriginalObject; the
            // returned token is not needed here.
            CheckObject(line);
            String ObjectType = line;
            if (line.StartsWith("object"))
            {
                // Only the last space-separated token of an object line is looked up, such as
                // "TLineSeries" from "object Series1: TLineSeries".
                ObjectType = line.Substring(line.LastIndexOf(" ") + 1);
            }
                
            if (SearchInLookUpTable(ref ObjectType))
            {
                return AddElementToChart(ObjectType);
            }
            else
            {
                String OriginalLine = ObjectType;
                String[] parts = SplitPropertyAndValue(ObjectType);
                // With several '=' signs, only the first two parts are used and the rest is
                // dropped.
                if (parts.Length >= 2)
                {
                    if (SearchInLookUpTable(ref parts[0]) && SearchInLookUpTable(ref parts[1]))
                    {
                        // The rebuilt line has no spaces around '='.
                        ObjectType = parts[0] + "=" + parts[1];
                        return AddElementToChart(ObjectType);
                    }
                    // Splitting again is needed because the && test above may already have
                    // replaced parts[0] even though parts[1] failed; this restores the
                    // untranslated pair.
                    parts = SplitPropertyAndValue(OriginalLine);
                    if(SearchInLookUpTable(ref parts[0]) || SearchInLookUpTable(ref parts[1]))
                    {
                        ObjectType = parts[0] + "=" + parts[1];
                        return AddElementToChart(ObjectType);
                    }
                }
                    // Reached when the line has no '=' or neither side is in the table.
                    return false;
            }
        }

        /// <summary>
        /// Position lines are handled first; otherwise CheckObject updates the object state and
        /// returns either the class token of an object line or the line itself.
        /// </summary>
        private bool AddElement(String line)
        {
            if(SetChartPosition(line.Trim()))
                return true;
            String ObjectType = CheckObject(line.Trim());
            return AddElementToChart(ObjectType);
        }

        /// <summary>
        /// Object kinds create the matching TeeChart object; any other line is rewritten into a C#
        /// assignment, compiled and run against a copy of the chart.
        /// </summary>
        private bool AddElementToChart(String ObjectType)
        {
            bool added = false;
            switch (CurrentObject)
            {
                case "Series":
                    // Each series object line advances the index; the increment is undone only
                    // when adding a new series fails.
                    SeriesIndex++;
                    ParentObject = CurrentObject;
                    String SeriesStyle = "Steema.TeeChart.Styles.";
                    // The short class name is completed with the namespace; "TLineSeries" reaches
                    // here as "Line", giving "Steema.TeeChart.Styles.Line".
                    if (!ObjectType.StartsWith(SeriesStyle))
                        ObjectType = SeriesStyle + ObjectType;
                    // Series beyond those loaded from the data file are created; an existing one
                    // is converted only when its runtime type differs.
                    if (chart.Series.Count <= SeriesIndex)
                    {
                        added = AddSeries(ObjectType);
                        if (!added)
                            SeriesIndex--;
                    }
                    else
                        if (ObjectType != chart[SeriesIndex].GetType().ToString())
                        {
                            try
                            {
                                ChangeSeriesStyle(ObjectType);
                                added = true;
                            }
                            catch (Exception e)
                            {
                                // The retry uses the lookup-table translation of the full original
                                // token. This ChangeSeriesStyle call is not guarded, so an
                                // exception here propagates to ConvertStream, which logs the line.
                                ObjectType = OriginalObject;
                                added = SearchInLookUpTable(ref ObjectType);
                                ChangeSeriesStyle(ObjectType);
                            }
                        }
                        else
                        {
                            added = true;
                        }
                    break;
                case "Tool":
                    ParentObject = CurrentObject;
                    String ToolStyle = "Steema.TeeChart.Tools.";
                    if (!ObjectType.StartsWith(ToolStyle))
                        ObjectType = ToolStyle + ObjectType;
                    // AddTool tries the name as given and then with a "Tool" suffix.
                    added = AddTool(ObjectType);
                    break;
                case "Function":
                    ParentObject = CurrentObject;
                    String FunctionStyle = "Steema.TeeChart.Functions.";
                    if (!ObjectType.StartsWith(FunctionStyle))
                        ObjectType = FunctionStyle + ObjectType;
                    // The function is attached to the current series index.
                    added = AddFunction(ObjectType, SeriesIndex);
                    break;
                // Only marks the start of the custom-axes collection; each "item" line inside it
                // creates an axis.
                case "CustomAxes":
                    ParentObject = CurrentObject;
                    added = true;
                    break;
                case "Axis":
                    ParentObject = CurrentObject;
                    added = AddAxis(ObjectType);
                    break;
                default:
                    // Converts property syntax to C# step by step: capitalised booleans, colour
                    // names and numbers, View3DOptions, custom-axis and series references, title
                    // names, quote style, and bold font.
                    ObjectType = ParseTrueFalse(ObjectType);
                    ObjectType = ParseColor(ObjectType);
                    ObjectType = ParseView3DOptions(ObjectType);
                    ObjectType = ParseCustomAxes(ObjectType);
                    ObjectType = ParseSeriesName(ObjectType);
                    bool IsTitle = false;
                    ObjectType = ParseChartTitle(ObjectType, ref IsTitle);
                    // Title lines skip the plain quote swap here; ParseAxisTitle swaps quotes and
                    // converts # character codes only for Title.Caption lines.
                    if(!IsTitle)
                        ObjectType = ParseStringsDelimiters(ObjectType);
                    else
                        ObjectType = ParseAxisTitle(ObjectType);
                    ObjectType = ParseBoldFont(ObjectType);

                    StringBuilder tempNewLine;

                    // The prefix is chosen by ParentObject. For a Line series at index 0,
                    // "Pen.Width = 2" becomes "((Steema.TeeChart.Styles.Line)tChart1[0]).Pen.Width
                    // = 2;".
                    switch (ParentObject)
                    {
                        case "Series":
                            // The cast uses the runtime type so that properties specific to the
                            // series class compile.
                            String SeriesObjectType = chart[SeriesIndex].GetType().ToString();
                            tempNewLine = new StringBuilder();
                            tempNewLine.Append("((");
                            tempNewLine.Append(SeriesObjectType);
                            tempNewLine.Append(")tChart1[");
                            tempNewLine.Append(SeriesIndex.ToString());
                            tempNewLine.Append("])");
                            tempNewLine.Append(".");
                            tempNewLine.Append(ObjectType);
                            tempNewLine.Append(";");
                            break;
                        case "Tool":
                            String ToolObjectType = chart.Tools[ToolIndex].GetType().ToString();
                            tempNewLine = new StringBuilder();
                            tempNewLine.Append("((");
                            tempNewLine.Append(ToolObjectType);
                            tempNewLine.Append(")tChart1.Tools[");
                            tempNewLine.Append(ToolIndex.ToString());
                            tempNewLine.Append("])");
                            tempNewLine.Append(".");
                            tempNewLine.Append(ObjectType);
                            tempNewLine.Append(";");
                            break;
                        case "Function":
                            String FunctionObjectType = chart[SeriesIndex].Function.GetType().ToString();
                            tempNewLine = new StringBuilder();
                            tempNewLine.Append("((");
                            tempNewLine.Append(FunctionObjectType);
                            tempNewLine.Append(")tChart1[");
                            tempNewLine.Append(SeriesIndex.ToString());
                            tempNewLine.Append("].Function)");
                            tempNewLine.Append(".");
                            tempNewLine.Append(ObjectType);
                            tempNewLine.Append(";");
                            break;
                        // Custom axes are addressed through Axes.Custom by the index of the last
                        // axis added.
                        case "Axis":
                            tempNewLine = new StringBuilder();
                            tempNewLine.Append("tChart1.Axes.Custom[");
                            tempNewLine.Append(AxisIndex.ToString());
                            tempNewLine.Append("]");
                            tempNewLine.Append(".");
                            tempNewLine.Append(ObjectType);
                            tempNewLine.Append(";");
                            break;
                        // At chart level CurrentObject is "tChart1", so "Header.Visible = true"
                        // becomes "tChart1.Header.Visible = true;".
                        default:
                            tempNewLine = new StringBuilder();
                            tempNewLine.Append(CurrentObject);
                            tempNewLine.Append(".");
                            tempNewLine.Append(ObjectType);
                            tempNewLine.Append(";");
                            break;
                    }
                    // The regex is tested on the rewritten property text, not on the prefixed
                    // statement. Only plain assignments are compiled and run; anything else
                    // returns false and the caller tries the lookup table.
                    MemoryStream outStream = System.Text.RegularExpressions.Regex.IsMatch(ObjectType, PlainAssignment) ? ConfigureChart(tempNewLine.ToString()) : null;
                    if (outStream != null)
                    {
                        outStream.Position = 0;
                        // Loading the script's template replaces the chart's whole state with the
                        // modified copy.
                        chart.Import.Template.Load(outStream);
                        added = true;
                    }
                    else
                        added = false;
                    break;
            }
            return added;
        }

        /// <summary>
        /// Creates the tool by type name from the assembly that holds TChart, trying "X" and then
        /// "XTool"; returns false only when both lookups fail.
        /// </summary>
        private bool AddTool(String ToolStyle)
        {
            System.Reflection.Assembly SourceAssembly = System.Reflection.Assembly.GetAssembly(chart.GetType());

            System.Runtime.Remoting.ObjectHandle handle;
            try
            {
                handle =
                    Activator.CreateInstance(SourceAssembly.ToString(),
                        ToolStyle);
            }
            catch (Exception e)
            {
                try
                {
                    handle =
                        Activator.CreateInstance(SourceAssembly.ToString(),
                        ToolStyle + "Tool");
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // If the created type is not a Tool, the cast throws and ConvertStream logs the line.
            Steema.TeeChart.Tools.Tool tool = (Steema.TeeChart.Tools.Tool)handle.Unwrap();

            chart.Tools.Add(tool);
            // Starts at -1 and is incremented after each add, so it points at the tool just added,
            // provided every tool was added through here.
            ToolIndex++;
            return true;
        }

        /// <summary>
        /// Same lookup pattern as AddTool, with a "Function" suffix; the parameter hides the field
        /// but receives the same value.
        /// </summary>
        private bool AddFunction(String FunctionStyle, int SeriesIndex)
        {
            System.Reflection.Assembly SourceAssembly = System.Reflection.Assembly.GetAssembly(chart.GetType());

            System.Runtime.Remoting.ObjectHandle handle;
            try
            {
                handle =
                    Activator.CreateInstance(SourceAssembly.ToString(),
                        FunctionStyle);
            }
            catch (Exception)
            {
                try
                {
                    handle =
                        Activator.CreateInstance(SourceAssembly.ToString(),
                        FunctionStyle + "Function");
                }
                catch (Exception)
                {
                    return false;
                }
            }

            Steema.TeeChart.Functions.Function function = (Steema.TeeChart.Functions.Function)handle.Unwrap();
            // The new function replaces any function the series already had.
            chart[SeriesIndex].Function = function;
            return true;
        }

        /// <summary>
        /// CheckObject always passes "Steema.TeeChart.Axis" for axis items; there is no suffix
        /// retry.
        /// </summary>
        private bool AddAxis(String AxisType)
        {
            System.Reflection.Assembly SourceAssembly = System.Reflection.Assembly.GetAssembly(chart.GetType());

            System.Runtime.Remoting.ObjectHandle handle;
            try
            {
                handle =
                    Activator.CreateInstance(SourceAssembly.ToString(),
                        AxisType);
            }
            catch (Exception e)
            {
                return false;
            }

            Steema.TeeChart.Axis axis = (Steema.TeeChart.Axis)handle.Unwrap();
            chart.Axes.Custom.Add(axis);
            // Property lines that follow are addressed as Axes.Custom[AxisIndex].
            AxisIndex++;
            return true;
        }

        /// <summary>
        /// Applies only while CurrentObject is still "TChart", so only Left and Top lines that come
        /// before any other chart property are caught.
        /// </summary>
        private bool SetChartPosition(String line)
        {
            bool pos = false;
            if (ChartPos && CurrentObject == "TChart")
            {
                if (line.StartsWith("Left ="))
                {
                    // "Left = 10" leaves " 10" after the replace, which converts to 10 because
                    // surrounding whitespace is accepted; a value outside the Int16 range throws,
                    // and the line is logged.
                    chart.Left = Convert.ToInt16(line.Replace("Left =", ""));
                    pos = true;
                }
                if (line.StartsWith("Top ="))
                {
                    chart.Top = Convert.ToInt16(line.Replace("Top =", ""));
                    pos = true;
                }
            }
            return pos;
        }

        /// <summary>
        /// Header and footer are built once and reused for every generated script.
        /// </summary>
        private void InitializeCode()
        {
            CreateCodeHeader();
            CreateCodeFooter();
        }

        /// <summary>
        /// The generated static InitChart loads the passed template into a fresh TChart and opens a
        /// try block; the single statement is placed between header and footer. Fragments are
        /// joined without line breaks, so the script source is one line.
        /// </summary>
        private void CreateCodeHeader()
        {
            codeHeader = new StringBuilder();
            codeHeader.Append("using System;");
            codeHeader.Append("using System.Windows.Forms;");
            codeHeader.Append("using System.IO;");
            codeHeader.Append("using Steema.TeeChart;");
            codeHeader.Append("");
            codeHeader.Append("public class Test");
            codeHeader.Append("{");
            codeHeader.Append(" public static int InitChart(ref MemoryStream chartStream)");
            codeHeader.Append(" {");
            codeHeader.Append("        TChart tChart1 = new TChart();");
            codeHeader.Append("");
            codeHeader.Append("        chartStream.Position = 0;");
            codeHeader.Append("        tChart1.Import.Template.Load(chartStream);");
            codeHeader.Append("");
            codeHeader.Append("        try");
            codeHeader.Append("        {");
        }

        /// <summary>
        /// Closes the try block: an exception in the statement returns -1; otherwise the chart is
        /// saved into a new MemoryStream assigned through the ref parameter, and the method returns
        /// 1.
        /// </summary>
        private void CreateCodeFooter()
        {
            codeFooter = new StringBuilder();
            codeFooter.Append("        }");
            codeFooter.Append("        catch (Exception)");
            codeFooter.Append("        {");
			codeFooter.Append("\t\t\t\t\treturn -1;");
            codeFooter.Append("        }");
            codeFooter.Append("");
            codeFooter.Append("        chartStream = new MemoryStream();");
            codeFooter.Append("        tChart1.Export.Template.Save(chartStream);");
            codeFooter.Append("");
            codeFooter.Append("        return 1;");
            codeFooter.Append(" }");
            codeFooter.Append("}");
        }

        /// <summary>
        /// Builds an in-memory library with no debug information; scripts can use only the listed
        /// assemblies.
        /// </summary>
        private void InitializeCompilerParameters()
        {
            compilerParams = new System.CodeDom.Compiler.CompilerParameters();
            compilerParams.CompilerOptions = "/target:library /optimize";
            compilerParams.GenerateExecutable = false;
            compilerParams.GenerateInMemory = true;
            compilerParams.IncludeDebugInformation = false;
            compilerParams.ReferencedAssemblies.Add("mscorlib.dll");
            compilerParams.ReferencedAssemblies.Add("System.dll");
            compilerParams.ReferencedAssemblies.Add("System.Drawing.dll");
            compilerParams.ReferencedAssemblies.Add("System.Windows.Forms.dll");
            // TeeChart.dll is expected in the application's startup folder.
            compilerParams.ReferencedAssemblies.Add(System.Windows.Forms.Application.StartupPath + "\\TeeChart.dll");
        }

        /// <summary>
        /// Each line of Equivalences.txt is "key,value", split at the first comma with both sides
        /// trimmed, so "A , B" maps "A" to "B". The file is searched in the startup folder and then
        /// two folders up; a line without a comma makes Substring throw, which aborts construction.
        /// </summary>
        private void CreateHashTable()
        {
            equivalencesHash = new System.Collections.Hashtable();
            String FilePath = "Equivalences.txt";
            StreamReader file;
            if (File.Exists(System.Windows.Forms.Application.StartupPath + "\\" + FilePath))
            {
                file = new StreamReader(System.Windows.Forms.Application.StartupPath + "\\" + FilePath);
            }
            else
                file = new StreamReader(System.Windows.Forms.Application.StartupPath + "\\../../" + FilePath);
            while (!file.EndOfStream)
            {
                String line = file.ReadLine();
                int position = line.IndexOf(",");
                String key = line.Substring(0, position);
                String value = line.Substring(position + 1);
                // Keeps the first value for a key; the presence check uses the key text before
                // trimming, while the stored key is trimmed.
                if (equivalencesHash[key] == null)
                {
                    equivalencesHash.Add(key.Trim(), value.Trim());
                }
            }
            file.Close();
        }

        /// <summary>
        /// Hashtable string keys match exactly and case-sensitively; on a hit the argument is
        /// replaced by the mapped value.
        /// </summary>
        private bool SearchInLookUpTable(ref String ObjectType)
        {
            if (equivalencesHash[ObjectType] != null)
            {
                ObjectType = equivalencesHash[ObjectType].ToString();
                return true;
            }
            else
                return false;

        }

        /// <summary>
        /// Tracks whether the reader is inside a point block. For example, "Data = {" returns true,
        /// a following value line keeps it true, and "}" returns false. Inside a block, any line
        /// containing "}" or "end" ends it.
        /// </summary>
        private bool CheckData(String line, bool data)
        {
            String temp = line.Trim();
            if ((temp.Contains("Data = {") || temp.Contains("Marks.Items = {")) && temp.Contains("}"))
            {
                return false;
            }
            else if (temp.Contains("Data = {") || temp.Contains("Marks.Items = {"))
                return true;
            if (data)
            {
                if (temp.Contains("}") || temp.Contains("end"))
                    return false;
            }
            return data;
        }

        /// <summary>
        /// Appending "Function" lets CheckObject classify the line: "TCumulative" becomes
        /// "TCumulativeFunction", then "CumulativeFunction" once the first character is dropped,
        /// then "Cumulative" with CurrentObject set to "Function".
        /// </summary>
        private void CheckFunctions(ref String line, System.IO.StreamReader reader)
        {
            if (line.StartsWith("object") && line.Contains("TCumulative"))
                line += "Function";
        }

        /// <summary>
        /// The title text sits on the line after the opener, so that line is consumed. For example,
        /// "'Sales')" becomes "Header.Text = \"Sales\"" through the quote swap, removal of the
        /// trailing ')', and # code conversion; only that one text line is used.
        /// </summary>
        private void CheckChartTitle(ref String line, System.IO.StreamReader reader)
        {
            if (line.StartsWith("Title.Text.Strings = ("))
            {
                line = reader.ReadLine();
                line = ParseStringsDelimiters(line);
                line = line.TrimEnd().TrimEnd(')');
                line = ParseSpecialCharacters(line);
                line = "Header.Text = " + line.Trim();
            }
        }

        /// <summary>
        /// Also trims the line, which the later checks rely on. For example, "BottomAxis.Visible =
        /// False" becomes "Axes.Bottom.Visible = False".
        /// </summary>
        private void CheckDefaultAxes(ref String line)
        {
            line = line.Trim();
            if (line.StartsWith("BottomAxis"))
                line = line.Replace("BottomAxis", "Axes.Bottom");
            if (line.StartsWith("LeftAxis"))
                line = line.Replace("LeftAxis", "Axes.Left");
            if (line.StartsWith("RightAxis"))
                line = line.Replace("RightAxis", "Axes.Right");
            if (line.StartsWith("TopAxis"))
                line = line.Replace("TopAxis", "Axes.Top");
            if (line.StartsWith("DepthAxis"))
                line = line.Replace("DepthAxis", "Axes.Depth");
            // The "DepthAxis" and "TopAxis" tests above cannot match "DepthTopAxis", so this test
            // sees the line unchanged.
            if (line.StartsWith("DepthTopAxis"))
                line = line.Replace("DepthTopAxis", "Axes.DepthTop");
        }

        /// <summary>
        /// Matches anywhere in the line, so "LeftWall.Color = clWhite" becomes "Walls.Left.Color =
        /// clWhite".
        /// </summary>
        private void ParseWalls(ref String line)
        {
            if (line.Contains("BottomWall"))
                line = line.Replace("BottomWall", "Walls.Bottom");
            if (line.Contains("LeftWall"))
                line = line.Replace("LeftWall", "Walls.Left");
            if (line.Contains("RightWall"))
                line = line.Replace("RightWall", "Walls.Right");
            if (line.Contains("BackWall"))
                line = line.Replace("BackWall", "Walls.Back");
        }
        #endregion
        
        #region Parsers
        /// <summary>
        /// Splits on every '=' and trims each part; "a = b" gives ["a", "b"], and a line without
        /// '=' gives a single element.
        /// </summary>
        private String[] SplitPropertyAndValue(String ObjectType)
        {
            String[] parts = ObjectType.Split('=');
            for (int i = 0; i < parts.Length; i++)
            {
                parts[i] = parts[i].Trim();
            }
            return parts;
        }

        /// <summary>
        /// Only a line ending in exactly this text is converted, such as "Header.Font.Style =
        /// [fsBold]" to "Header.Font.Bold = true"; other style sets are left as they are and fail
        /// the plain-assignment check.
        /// </summary>
        private String ParseBoldFont(String ObjectType)
        {
            if (ObjectType.EndsWith("Font.Style = [fsBold]"))
            {
                ObjectType = ObjectType.Replace("Style = [fsBold]", "Bold = true");
            }
            return ObjectType;
        }

        /// <summary>
        /// "Axes.Left.Title.Caption = 'Km'" gets double quotes, and only the text after the first
        /// '=' goes through # code conversion.
        /// </summary>
        private String ParseAxisTitle(String ObjectType)
        {
            if (ObjectType.Contains("Title.Caption"))
            {
                ObjectType = ParseStringsDelimiters(ObjectType);
                int end = ObjectType.IndexOf("=");
                ObjectType = ObjectType.Substring(0, end + 1) + ParseSpecialCharacters(ObjectType.Substring(end+1));
            }
            return ObjectType;
        }

        /// <summary>
        /// Renames title properties only for chart-level lines, so "Title.Font.Color" becomes
        /// "Header.Font.Color". IsTitle sends the line through ParseAxisTitle instead of the plain
        /// quote swap.
        /// </summary>
        private String ParseChartTitle(String ObjectType, ref bool IsTitle)
        {
			if (CurrentObject == "tChart1")
			{
				if (ObjectType.StartsWith("Title"))
				{
                    ObjectType = ObjectType.Replace("Title", "Header");
                    IsTitle = true;
                }
                else if (ObjectType.StartsWith("Foot"))
				{
                    ObjectType = ObjectType.Replace("Foot", "Footer");
                    IsTitle = true;
                }
                else if (ObjectType.StartsWith("SubTitle"))
                {
                    ObjectType = ObjectType.Replace("SubTitle", "SubHeader");
                    IsTitle = true;
                }
                else if (ObjectType.StartsWith("SubFoot"))
                {
                    ObjectType = ObjectType.Replace("SubFoot", "SubFooter");
                    IsTitle = true;
                }
                else if (ObjectType.StartsWith("Header") || ObjectType.Contains("Title.Caption"))
                {
                    IsTitle = true;
                }
            }
            return ObjectType;
        }

        /// <summary>
        /// The replacement is textual, so it also changes these words inside quoted values.
        /// </summary>
        private static String ParseTrueFalse(String ObjectType)
        {
            ObjectType = ObjectType.Replace("False", "false");
            ObjectType = ObjectType.Replace("True", "true");
            return ObjectType;
        }

        private static String ParseView3DOptions(String ObjectType)
        {
            ObjectType = ObjectType.Replace("View3DOptions", "Aspect");
            return ObjectType;
        }

        /// <summary>
        /// "CustomVertAxis = 0" becomes "CustomVertAxis =tChart1.Axes.Custom[0]", which the
        /// plain-assignment pattern still accepts.
        /// </summary>
        private static String ParseCustomAxes(String ObjectType)
        {
            if(ObjectType.Contains("CustomVertAxis =") || ObjectType.Contains("CustomHorizAxis ="))
            {
                int end = ObjectType.IndexOf("=");
                String obj = ObjectType.Substring(end + 1).Trim();
                ObjectType = ObjectType.Substring(0, end + 1) + "tChart1.Axes.Custom[" + obj + "]";
            }
            return ObjectType;
        }

        /// <summary>
        /// Replaces a series name after '=' with its chart index. With no supplied names,
        /// "DataSource = Series2" becomes "DataSource =tChart1[1]". Any text after a dot in the
        /// value is dropped, and a name that isn't found leaves the line unchanged.
        /// </summary>
        private String ParseSeriesName(String ObjectType)
        {
            if (ObjectType.Contains("= Series"))
            {
                int end = ObjectType.IndexOf("=");
                int dot = ObjectType.IndexOf(".");
                String seriesName;
                if (dot != -1)
                {
                    seriesName = ObjectType.Substring(end + 1, dot - (end + 1)).Trim();
                }
                else
                    seriesName = ObjectType.Substring(end + 1).Trim();
                int seriesIndex = -1;
                int numSeries = SeriesNames.Count == 0 ? chart.Series.Count : SeriesNames.Count;
                for (int i = 0; i < numSeries; i++)
                {
                    String tempName = SeriesNames.Count == 0 ? "Series" + (i + 1).ToString() : SeriesNames[i].ToString();
                    if (tempName == seriesName)
                    {
                        seriesIndex = i;
                        break;
                    }
                }
                if(seriesIndex != -1)
                    ObjectType = ObjectType.Substring(0, end + 1) + "tChart1[" + seriesIndex + "]";
            }
            return ObjectType;
        }
        

        private String ParseSpecialCharacters(String ObjectType)
        {
            ObjectType = ObjectType.Trim();
            for (int position = ObjectType.LastIndexOf("#"); position != -1; position = position > 0 ? ObjectType.LastIndexOf("#", position - 1) : -1)
            {
                // An odd number of quotes before the '#' means it lies inside a string literal, so
                // it is left alone.
                if (ObjectType.Substring(0, position).Split('"').Length % 2 == 0)
                    continue;
                int digits = 0;
                while (position + digits + 1 < ObjectType.Length && Char.IsDigit(ObjectType[position + digits + 1]))
                    digits++;
                String escape = "\\u" + Convert.ToInt32(ObjectType.Substring(position + 1, digits)).ToString("x4");
                int newPosition = position + digits + 1;
                if (newPosition < ObjectType.Length && ObjectType[newPosition] == '"')
                    newPosition++;
                if (position == 0)
                {
                    ObjectType = "\"" + escape + ObjectType.Substring(newPosition);
                }
                else
                {
                    String previous = ObjectType;
                    ObjectType = ObjectType.Substring(0, ObjectType[position - 1] == '"' ? position - 1 : position) + escape;
                    if (newPosition < previous.Length)
                    { 
                        ObjectType += previous.Substring(newPosition); 
                    }
                }
            }
            if (!ObjectType.EndsWith("\""))
                ObjectType += "\"";
            return ObjectType;
        }

        /// <summary>
        /// Swaps every single quote for a double quote; quotes inside the text are not escaped.
        /// </summary>
        private static String ParseStringsDelimiters(String ObjectType)
        {
            ObjectType = ObjectType.Replace("'", "\"");
            return ObjectType;
        }

        /// <summary>
        /// Named colours such as "Color = clRed" become "System.Drawing.Color.Red", and "None" maps
        /// to Transparent. A numeric value is split into bytes; on a little-endian platform 255
        /// gives FromArgb(255, 0, 0), in the ", " format the plain-assignment pattern expects, and
        /// -1 becomes Black. Non-numeric values are left unchanged.
        /// </summary>
        private static String ParseColor(String ObjectType)
        {
            if (ObjectType.Contains("= cl") || ObjectType.Contains("=cl"))
            {
                ObjectType = ObjectType.Replace("=cl", "= System.Drawing.Color.");
                ObjectType = ObjectType.Replace("= cl", "= System.Drawing.Color.");
                if (ObjectType.Contains("None"))
                {
                    ObjectType = ObjectType.Replace("None", "Transparent");
                }
            }
            else
            if (ObjectType.Contains("Color = ") || ObjectType.Contains("Color="))
            {
                int eq = ObjectType.LastIndexOf("=") ;
                String value = ObjectType.Substring(eq + 1);
                value = value.Trim();
                try
                {
                    int colorValue = Convert.ToInt32(value);
                    if (colorValue == -1)
                        value = " System.Drawing.Color.Black";
                    else
                    {
                        byte[] colors = BitConverter.GetBytes(colorValue);
                        value = colors[0] + ", " + colors[1] + ", " + colors[2];
                        value = " System.Drawing.Color.FromArgb(" + value + ")";
                    }
                    ObjectType = ObjectType.Substring(0, ObjectType.LastIndexOf("=") + 1) + value;
                }
                catch (Exception e)
                { 
                }
            }
            return ObjectType;
        }

        /// <summary>
        /// Classifies a line and updates CurrentObject. An object line yields its class name
        /// without the first character and the kind suffix, such as "TToolTipTool" to "ToolTip". A
        /// property line after an object sets CurrentObject to "", so AddElementToChart prefixes it
        /// by ParentObject. An object line with no known suffix leaves CurrentObject unchanged.
        /// </summary>
        private String CheckObject(String line)
        {
            String ObjectType = "";
            if(line.StartsWith("object"))
            {
                ObjectType = line.Substring(line.LastIndexOf(" ")+1);
                OriginalObject = ObjectType;
                ObjectType = ObjectType.Substring(1);
                GetObjectStyle(ref ObjectType, "Series");
                GetObjectStyle(ref ObjectType,"Tool");
                GetObjectStyle(ref ObjectType,"Function");
            }
            else if (line.Contains("CustomAxes = <"))
            {
                CurrentObject = "CustomAxes";
            }
            else if (line.Contains("item") && (ParentObject == "CustomAxes" || ParentObject == "Axis"))
            {
                CurrentObject = "Axis";
                ObjectType = "Steema.TeeChart.Axis";
            }
            else if (line.Contains("end>") && (ParentObject == "CustomAxes" || ParentObject == "Axis"))
            {
                // "end>" closes the custom-axes collection, and later property lines apply to the
                // chart again.
                CurrentObject = "tChart1";
                ParentObject = "";
            }

            else
            {
                if (CurrentObject == "TChart")
                {
                    CurrentObject = "tChart1";
                }
                else if (CurrentObject != "tChart1") CurrentObject = "";
                ObjectType = line;
            }
            return ObjectType;
        }

        /// <summary>
        /// Replace removes every occurrence of the kind word, not only the trailing one.
        /// </summary>
        private void GetObjectStyle(ref String ObjectType, String ObjectKind)
        {
            if (ObjectType.EndsWith(ObjectKind))
            {
                ObjectType = ObjectType.Replace(ObjectKind, "");
                CurrentObject = ObjectKind;
            }
        }

        #endregion

        /// <summary>
        /// A new instance is created only to get the target type; Series.ChangeType receives the
        /// existing series by reference.
        /// </summary>
        private void ChangeSeriesStyle(String ObjectType)
        {
            Steema.TeeChart.Styles.Series SourceSeries = chart[SeriesIndex];
            Steema.TeeChart.Styles.Series DestSeries = CreateSeriesObject(ObjectType);
            Steema.TeeChart.Styles.Series.ChangeType(ref SourceSeries, DestSeries.GetType());
        }

        /// <summary>
        /// Any reflection or type failure returns false, so the caller can undo the index
        /// increment.
        /// </summary>
        private bool AddSeries(String SeriesStyle)
        {
            try
            {
                Steema.TeeChart.Styles.Series series = CreateSeriesObject(SeriesStyle);
                chart.Series.Add(series);
            }
            catch (Exception e)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Throws if the type name isn't found in the TeeChart assembly or isn't a Series.
        /// </summary>
        private Steema.TeeChart.Styles.Series CreateSeriesObject(String SeriesStyle)
        {
            System.Reflection.Assembly SourceAssembly = System.Reflection.Assembly.GetAssembly(chart.GetType());

            System.Runtime.Remoting.ObjectHandle handle =
                Activator.CreateInstance(SourceAssembly.ToString(),
                    SeriesStyle);
            return (Steema.TeeChart.Styles.Series)handle.Unwrap();
        }

        /// <summary>
        /// Snapshots the current chart into the shared stream field, builds and runs the script,
        /// and returns that field after RunScript has replaced it with the script's output; returns
        /// null on any failure.
        /// </summary>
        public MemoryStream ConfigureChart(String newLine)
        {
            stream = new MemoryStream();
            chart.Export.Template.Save(stream);
            CreateScript(newLine);
            if (CompileAndExecuteCode() == 1)
                return stream;
            else
                return null;
        }

        /// <summary>
        /// Each call replaces the previous script; codeText1 is header, statement, footer.
        /// </summary>
        private void CreateScript(String newLine)
        {
            codeText1 = new StringBuilder();
            codeText1.Append(codeHeader);
            codeText1.Append(newLine);
            codeText1.Append(codeFooter);
        }

        /// <summary>
        /// Returns the script's own result, 1 or -1; compile errors give a null assembly, which
        /// RunScript also turns into -1.
        /// </summary>
        private int CompileAndExecuteCode()
        {
            try
            {
                // The 'CreateScriptEnv' method generates the actual assembly in memory.
                System.Reflection.Assembly entryAssem = CreateScriptEnv();

                // The 'RunScript' method invokes the 'InitChart' method of the Test class.
                return RunScript(entryAssem, "InitChart");
            }
            catch (Exception ex)
            {
                LogAllErrMsgs("Error:  An exception occurred while compiling the script", ex);
                return NoOrErrorRetValue;
            }

        }
        
        /// <summary>
        /// Compiler errors are written to the console and produce null instead of an exception.
        /// </summary>
        private System.Reflection.Assembly CreateScriptEnv()
        {
            System.CodeDom.Compiler.CompilerResults results;

            results = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromSource(compilerParams, codeText1.ToString());


            if (results.Errors.Count > 0)
            {
                foreach (System.CodeDom.Compiler.CompilerError oneError in results.Errors)
                    Console.WriteLine( oneError.ErrorText);
                return null;
            }
            else
            {
                return results.CompiledAssembly;
            }
        }

        /// <summary>
        /// Looks through the types of the first module for a public static method named entryPoint
        /// and invokes the first one found. The ref parameter is written back into args[0], so the
        /// stream field is refreshed from it after the call; only an Int32 result is passed
        /// through.
        /// </summary>
        private int RunScript(System.Reflection.Assembly assembly, String entryPoint)
        {
            try
            {
                if (assembly != null)
                {
                    System.Reflection.Module[] modArray = assembly.GetModules(false);
                    System.Type[] typeArray = modArray[0].GetTypes();

                    foreach (System.Type type in typeArray)
                    {
                        System.Reflection.MethodInfo entryPointMethod = type.GetMethod(entryPoint, System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                        // Ensure that the 'Public' and 'Static' member of the assembly exists.
                        if (entryPointMethod != null)
                        {
                            // Invoke the 'entry point' method with the specified arguments.
                            System.IO.MemoryStream[] args = { stream };
                            if (entryPointMethod.ReturnType.Name != "Int32")
                            {
                                int RetValue = (int)entryPointMethod.Invoke(null, args);
                                stream = args[0];
                                return NoOrErrorRetValue;
                            }
                            else
                            {
                                int RetValue = (int)entryPointMethod.Invoke(null, args);
                                stream = args[0];
                                return RetValue;
                            }
                        }
                    }// Try the next executable type in the array.

                    // If we get here, we could not find a valid entry point.
                    LogAllErrMsgs("No entry point");
                    Console.WriteLine("Help!");
                }//end if
            }//end try
            catch (Exception ex)
            {
                LogAllErrMsgs("Error:  An exception occurred while executing the script", ex);
            }

            // Default return if script doesn't explicitly specify one or if there's an error.
            return NoOrErrorRetValue;
        }

        /// <summary>
        /// Static, so messages from every instance accumulate in one buffer.
        /// </summary>
        private static StringBuilder errMsg = new StringBuilder();

        private static void DisplayErrorMsg()
        {
            if (errMsg.Length > 0)
            {
            }
        }

        /// <summary>
        /// Logs the message alone, without exception details.
        /// </summary>
        internal static void LogAllErrMsgs(String customMsg)
        {
            LogAllErrMsgs(customMsg, null);
        }
        /// <summary>
        /// Each entry starts after two line breaks and lists the exception and each inner exception
        /// on its own tab-indented line.
        /// </summary>
        internal static void LogAllErrMsgs(String customMsg, Exception ex)
        {
            errMsg.Append("\r\n").Append("\r\n").Append(customMsg).Append("\r\n");

            while (ex != null)
            {
                errMsg.Append("\t").Append(ex.Message).Append("\r\n");
                ex = ex.InnerException;
            }
        }
    }
}
