/// <summary>
/// Flag values are powers of two so several licenses can be combined with bitwise OR, for example 2
/// | 4 = 6.
/// </summary>
public enum BC_Licenses
{
    /// <summary>Licenci Demo para una prueba de la DLL sin comprar la Licencia</summary>
    BC_LIC_DEMO = 1,
    /// <summary>Código de barras Univeral</summary>
    BC_LIC_LINEAR = 2,
    /// <summary>Código de barras PDF417</summary>
    BC_LIC_PDF417 = 4,
    /// <summary>Código de barras DataMatrix</summary>
    BC_LIC_DATAM = 8,
    /// <summary>Código de barras QRCODE</summary>
    BC_LIC_QRCODE = 16,
    /// <summary>Código de barras Aztec</summary>
    BC_LIC_AZTEC = 32
};
