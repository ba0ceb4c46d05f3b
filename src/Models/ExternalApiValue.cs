/*
 * An empty model class with no members.
 */
namespace QuavoRix.WinUI.Models;

public class ExternalApiValue
{
}
