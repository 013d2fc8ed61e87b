/*
 * Runs Main end to end on temp files: a two-block file comes back transformed block by block, and
 * bad arguments return 1.
 */
using System;
using System.IO;
using Xunit;

public class ProgramTests
{
    [Fact]
    public void MainTransformsEachBlockOfTheFile()
    {
        string input = Path.GetTempFileName();
        string output = Path.GetTempFileName();
        var values = new float[128];
        values[0] = 16;
        values[64] = 8;
        var bytes = new byte[512];
        Buffer.BlockCopy(values, 0, bytes, 0, 512);
        File.WriteAllBytes(input, bytes);

        Assert.Equal(0, Program.Main(new[] { input, output }));
        byte[] written = File.ReadAllBytes(output);
        Assert.Equal(512, written.Length);
        Buffer.BlockCopy(written, 0, values, 0, 512);
        for (int i = 0; i < 128; i++)
        {
            // Each block holds only a DC term, so its output is flat: 8 * (0.5 * 16 / 4) = 16.
            Assert.Equal(i < 64 ? 16f : 8f, values[i]);
        }
        File.Delete(input);
        File.Delete(output);
    }

    [Fact]
    public void MainRefusesAMissingInputOrWrongArguments()
    {
        string output = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".bin");
        // Open fails on the missing input, so Main returns before opening the output file.
        Assert.Equal(1, Program.Main(new[] { output + ".missing", output }));
        Assert.False(File.Exists(output));
        Assert.Equal(1, Program.Main(new[] { output }));
    }
}
