/*
 * Tests the converter end to end: Survey writes a definition file, and optionally its data file,
 * into a new temporary directory, and Run calls Main while capturing console output. One test
 * checks the CSV written beside the definition file; the other checks the printed messages when
 * the argument or the data file is missing.
 */
using System;
using System.IO;
using Convert_ASEG_GDF2_to_CSV;
using Xunit;

public class ASEGConverterTests
{
    static string Survey(bool withDat)
    {
        // A random directory per call keeps the .dat and .csv paths derived from survey.dfn apart
        // between tests.
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        File.WriteAllLines(Path.Combine(dir, "survey.dfn"), new[] {
            "DEFN   ST=RECD,RT=COMM;RT:A4;COMMENTS:A76",
            "DEFN 1 ST=RECD,RT=;LINE:I5:NAME=line",
            "DEFN 2 ST=RECD,RT=;MAG:F10.3:NULL=-9999.000,NAME=mag",
            "DEFN 3 ST=RECD,RT=;EM:2F5.1:NAME=em",
            "DEFN 4 ST=RECD,RT=;SITE:A12:NAME=site" });
        if (withDat)
            File.WriteAllLines(Path.Combine(dir, "survey.dat"), new[] {
                "00102 57123.450  1.2  3.4Smith, Hill ",
                "00103 -9999.000  5.6  7.8Creek",
                "00104  57130.1" });
        return Path.Combine(dir, "survey.dfn");
    }

    static string Run(params string[] args)
    {
        var output = new StringWriter();
        Console.SetOut(output);
        ASEGConverter.Main(args);
        return output.ToString();
    }

    [Fact]
    public void ConvertsDatBesideDfnToCsv()
    {
        string dfn = Survey(true);
        Run(dfn);
        // The expected rows show the rules: EM expands to em[0] and em[1], the -9999.000 null
        // becomes an empty field, and the comma in site forces quoting.
        Assert.Equal(new[] { "line,mag,em[0],em[1],site", "102,57123.45,1.2,3.4,\"Smith, Hill\"", "103,,5.6,7.8,Creek", "104,57130.1" },
            File.ReadAllLines(Path.ChangeExtension(dfn, ".csv")));
    }

    [Fact]
    public void PrintsUsageOrMissingDatAndWritesNothing()
    {
        string dfn = Survey(false);
        string usage = "Usage: aseg_dfn_to_csv.exe <filename.dfn>";
        Assert.Equal(usage, Run().Trim());
        Assert.Equal(usage, Run("missing.dfn").Trim());
        Assert.Equal("DAT file not found: " + Path.ChangeExtension(dfn, ".dat"), Run(dfn).Trim());
        Assert.False(File.Exists(Path.ChangeExtension(dfn, ".csv")));
    }
}
