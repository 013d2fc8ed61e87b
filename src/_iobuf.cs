/// <summary>
/// The C runtime's FILE; its layout is the runtime's own, so it is only ever held by pointer.
/// </summary>
internal struct _iobuf
{
}
