using System;
using System.Runtime.InteropServices;

/// <summary>
/// The managed start: inverse-transforms each block of 64 floats of one file into another.
/// </summary>
internal static unsafe class Program
{
    /// <summary>
    /// Program &lt;input&gt; &lt;output&gt;; returns 0 once every whole block is written, else 1.
    /// </summary>
    internal static int Main(string[] args)
    {
        if (args.Length != 2)
        {
            Console.Error.WriteLine("usage: Program <input> <output>");
            return 1;
        }
        _iobuf* input = Open(args[0], "rb");
        if (input == null)
        {
            return 1;
        }
        _iobuf* output = Open(args[1], "wb");
        if (output == null)
        {
            Module.fclose(input);
            return 1;
        }
        float* block = (float*)Module.malloc(64 * sizeof(float));
        int blocks = 0;
        while (Module.fread(block, sizeof(float), 64, input) == 64)
        {
            Module.jpeg_idct(block);
            Module.fwrite(block, sizeof(float), 64, output);
            blocks += 1;
        }
        Module.free(block);
        Module.fclose(input);
        Module.fclose(output);
        Console.WriteLine(blocks + " blocks written");
        return 0;
    }

    /// <summary>
    /// fopen with the path and mode handed over as ANSI strings; says so on stderr when it fails.
    /// </summary>
    internal static _iobuf* Open(string path, string mode)
    {
        IntPtr pathAnsi = Marshal.StringToHGlobalAnsi(path);
        IntPtr modeAnsi = Marshal.StringToHGlobalAnsi(mode);
        _iobuf* file = Module.fopen((sbyte*)pathAnsi, (sbyte*)modeAnsi);
        Marshal.FreeHGlobal(pathAnsi);
        Marshal.FreeHGlobal(modeAnsi);
        if (file == null)
        {
            Console.Error.WriteLine("cannot open " + path);
        }
        return file;
    }
}
