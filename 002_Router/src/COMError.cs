/// <summary>
/// Holds COM HRESULT status codes as unsigned constants for comparison.
/// </summary>
class COMError
{
    public const uint E_UNEXPECTED = 0x8000ffff,
E_POINTER = 0x80004003,
E_FAIL = 0x80004005,
S_FALSE = 1,
            S_OK = 0;
}
