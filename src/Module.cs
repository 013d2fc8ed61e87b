/*
 * Declares C runtime stream and heap entry points from msvcrt and implements an in-place 8x8 float
 * inverse transform. jpeg_idct treats its argument as a row-major block of 64 floats. It first
 * runs eight column iterations, each overwriting one column, then eight row iterations over those
 * column results. The column pass must therefore finish before the row pass, and the buffer holds
 * the final values, with no scaling or clamping, when it returns.
 */
using System.Runtime.InteropServices;
using System.Security;

#pragma warning disable 1591

internal unsafe class Module
{
    /// <summary>
    /// Each import uses the cdecl convention and ExactSpelling, so the runtime binds the plain C
    /// export name without searching for suffixed variants; every pointer passed is raw unmanaged
    /// memory.
    /// </summary>
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint fread(void* buffer, uint size, uint count, _iobuf* stream);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fseek(_iobuf* stream, int offset, int origin);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void free(void* memory);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint fwrite(void* buffer, uint size, uint count, _iobuf* stream);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern int fclose(_iobuf* stream);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern void* malloc(uint size);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern _iobuf* fopen(sbyte* path, sbyte* mode);
    [DllImport("msvcrt", CallingConvention = CallingConvention.Cdecl, ExactSpelling = true)]
    [SuppressUnmanagedCodeSecurity]
    public static extern uint _mainCRTStartup();

    public static unsafe void jpeg_idct(float* data)
    {
        float* dataPtr;
        // Points at row 1, so even rows 0, 2, 4, 6 sit at offsets -8, +8, +24, +40 and odd rows 1,
        // 3, 5, 7 at 0, +16, +32, +48.
        float* offsetPtr = data + 8;
        float odd7, xtmp1, xtmp2, xp2, xp3, xp1, xm1, xm2, xp4, xm4, xm5, xm3, rotated, xm0, even0;
        uint remaining = 8;

        // Column pass.
        do
        {
            even0 = *(offsetPtr - 8);
            xp4 = *(offsetPtr + 8);
            xp2 = *(offsetPtr + 24);
            xp1 = *(offsetPtr + 40);
            // Even part: rows 0 and 4 give a sum and difference, and rows 2 and 6 give a sum and a
            // sqrt(2)-weighted difference minus that sum; these four are then butterflied into the
            // even terms.
            xp3 = xp2 + even0;
            xm2 = even0 - xp2;
            xm3 = xp1 + xp4;
            xm1 = (xp4 - xp1) * 1.4142135f - xm3;
            even0 = xm3 + xp3;
            xp1 = xp3 - xm3;
            xp4 = xm1 + xm2;
            xp2 = xm2 - xm1;
            // Odd part: the rotation term is computed once and shared by two weighted paths, and
            // xtmp2, xtmp1 and xm0 form a chain where each uses the one before it.
            xm0 = *offsetPtr;
            xtmp1 = *(offsetPtr + 16);
            xtmp2 = *(offsetPtr + 32);
            odd7 = *(offsetPtr + 48);
            xm4 = xtmp2 + xtmp1;
            xm5 = xtmp2 - xtmp1;
            xm3 = odd7 + xm0;
            xm2 = xm0 - odd7;
            odd7 = xm3 + xm4;
            xm0 = (xm3 - xm4) * 1.4142135f;
            rotated = (xm2 + xm5) * 1.847759f;
            xp3 = xm2 * 1.0823922f - rotated;
            xm1 = rotated - xm5 * 2.613126f;
            xtmp2 = xm1 - odd7;
            xtmp1 = xm0 - xtmp2;
            xm0 = xtmp1 + xp3;
            *(offsetPtr - 8) = odd7 + even0;
            *(offsetPtr + 48) = even0 - odd7;
            *offsetPtr = xtmp2 + xp4;
            *(offsetPtr + 40) = xp4 - xtmp2;
            *(offsetPtr + 8) = xtmp1 + xp2;
            *(offsetPtr + 32) = xp2 - xtmp1;
            *(offsetPtr + 24) = xm0 + xp1;
            *(offsetPtr + 16) = xp1 - xm0;

            // A one-float step moves to the next column; eight steps cover the block.
            offsetPtr += 1;
            remaining -= 1;
        } while (remaining > 0);

        // Starting at element 1 makes offset -1 the row's first value; each row's eight results
        // replace its inputs before the pointer moves 8 floats to the next row.
        dataPtr = data + 1;
        remaining = 8;
        do
        {
            // Same even butterfly as the column pass, taken from row elements 0, 2, 4, 6.
            xp3 = *(dataPtr + 3) + *(dataPtr - 1);
            xm2 = *(dataPtr - 1) - *(dataPtr + 3);
            xp1 = *(dataPtr + 5) + *(dataPtr + 1);
            xm1 = (*(dataPtr + 1) - *(dataPtr + 5)) * 1.4142135f - xp1;
            xp4 = xp1 + xp3;
            xp1 = xp3 - xp1;
            xp2 = xm1 + xm2;
            xm1 = xm2 - xm1;
            xm3 = *(dataPtr + 2) + *(dataPtr + 4);
            xm4 = *(dataPtr + 4) - *(dataPtr + 2);
            // Elements 1, 3, 5, 7 go through the same rotation chain, with xp3 reused to hold the
            // final odd term.
            xtmp1 = *(dataPtr + 6) + *dataPtr;
            xtmp2 = *dataPtr - *(dataPtr + 6);
            odd7 = xtmp1 + xm3;
            xm2 = (xtmp1 - xm3) * 1.4142135f;
            rotated = (xtmp2 + xm4) * 1.847759f;
            xp3 = xtmp2 * 1.0823922f - rotated;
            xm5 = rotated - xm4 * 2.613126f;
            xtmp2 = xm5 - odd7;
            xtmp1 = xm2 - xtmp2;
            xp3 = xtmp1 + xp3;
            *(dataPtr - 1) = odd7 + xp4;
            *(dataPtr + 6) = xp4 - odd7;
            *dataPtr = xtmp2 + xp2;
            *(dataPtr + 5) = xp2 - xtmp2;
            *(dataPtr + 1) = xtmp1 + xm1;
            *(dataPtr + 4) = xm1 - xtmp1;
            *(dataPtr + 3) = xp3 + xp1;
            *(dataPtr + 2) = xp1 - xp3;

            dataPtr += 8;
            remaining -= 1;
        } while (remaining > 0);
    }
}
