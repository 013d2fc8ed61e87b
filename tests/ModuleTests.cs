/*
 * Calls the native functions directly: it checks that jpeg_idct matches a double-precision
 * textbook inverse DCT up to a fixed factor, and that fopen, fwrite, fseek and fread act as C
 * stdio does on a temp file.
 */
using System;
using System.IO;
using Xunit;

public unsafe class ModuleTests
{
    /// <summary>
    /// The prescale the transform expects: 1 for index 0, cos(k pi / 16) sqrt(2) for k = 1..7.
    /// </summary>
    static double Scale(int k)
    {
        return k == 0 ? 1 : Math.Cos(k * Math.PI / 16) * Math.Sqrt(2);
    }

    [Fact]
    public void JpegIdctGivesEightTimesTheTextbookInverse()
    {
        var coefficients = new double[64];
        coefficients[0] = 40;
        coefficients[1] = -12;
        coefficients[8] = 7;
        coefficients[21] = 5;
        coefficients[42] = -3;
        coefficients[59] = 2;
        coefficients[63] = 1.5;
        var block = new float[64];
        for (int i = 0; i < 64; i++)
        {
            // The coefficient at row u, column v is multiplied by Scale(u) times Scale(v), since
            // jpeg_idct takes prescaled input, while the reference sum below uses the raw
            // coefficients.
            block[i] = (float)(coefficients[i] * Scale(i / 8) * Scale(i % 8));
        }
        fixed (float* data = block)
        {
            Module.jpeg_idct(data);
        }
        for (int x = 0; x < 8; x++)
        {
            for (int y = 0; y < 8; y++)
            {
                double sum = 0;
                for (int u = 0; u < 8; u++)
                {
                    for (int v = 0; v < 8; v++)
                    {
                        sum += (u == 0 ? Math.Sqrt(0.5) : 1) * (v == 0 ? Math.Sqrt(0.5) : 1) * coefficients[u * 8 + v]
                            * Math.Cos((2 * x + 1) * u * Math.PI / 16) * Math.Cos((2 * y + 1) * v * Math.PI / 16);
                    }
                }
                // The textbook inverse divides by 4 and weights index 0 by sqrt(1/2), and
                // jpeg_idct must give eight times that.
                Assert.Equal(8 * sum / 4, block[x * 8 + y], 1e-3);
            }
        }
    }

    [Fact]
    public void FreadAfterFseekReturnsWhatIsLeft()
    {
        string path = Path.GetTempFileName();
        float* buffer = (float*)Module.malloc(4 * sizeof(float));
        for (int i = 0; i < 4; i++)
        {
            buffer[i] = i + 1;
        }
        _iobuf* file = Program.Open(path, "wb");
        Assert.Equal(4u, Module.fwrite(buffer, sizeof(float), 4, file));
        Assert.Equal(0, Module.fclose(file));
        // Zeroing these keeps the earlier 1 and 2 from passing the final check by chance.
        buffer[0] = buffer[1] = 0;
        file = Program.Open(path, "rb");
        Assert.Equal(0, Module.fseek(file, 8, 0));
        // Skipping 8 bytes leaves two of the four floats, so fread reports 2 items.
        Assert.Equal(2u, Module.fread(buffer, sizeof(float), 4, file));
        Module.fclose(file);
        Assert.Equal(new[] { 3f, 4f }, new[] { buffer[0], buffer[1] });
        Module.free(buffer);
        File.Delete(path);
    }
}
