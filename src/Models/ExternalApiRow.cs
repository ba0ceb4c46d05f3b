namespace QuavoRix.WinUI.Models;

/// <summary>One line of the external info panel.</summary>
public record ExternalApiRow(string Label, string Value)
{
    public override string ToString() => $"{Label}: {Value}";
}
