// Stand-in for the Windows SDK's window handle type: an empty struct, only ever used through a
// pointer.
internal struct HWND__
{
}
