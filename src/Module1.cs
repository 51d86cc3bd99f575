/// <summary>
/// Empty internal class with no members or behavior of its own.
/// </summary>
internal class Module1
{
}
