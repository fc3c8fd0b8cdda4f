/*
 * Marker attribute for classes, with no members or behavior of its own.
 */
namespace Microsoft.Extensions.Validation.Embedded;

[AttributeUsage(AttributeTargets.Class)]
internal sealed class ValidatableTypeAttribute : Attribute
{
}
