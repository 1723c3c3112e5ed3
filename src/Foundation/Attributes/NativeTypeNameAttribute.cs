using System.ComponentModel;

namespace ZalveLix.Foundation.Attributes;

/// <summary>
/// Records the C/C++ type name of a generated P/Invoke declaration.
/// </summary>
internal class NativeTypeNameAttribute(
    string name) : DescriptionAttribute(name)
{
    /// <summary>
    /// Gets the native type name recorded by the generator.
    /// </summary>
    public string Name { get; } = name;

    /// <inheritdoc />
    public override string Description
        => Name;

    /// <inheritdoc />
    public override string ToString()
        => Name;
}
