/*
 * Exposes an Id; the out marker makes T covariant for reference types.
 */
namespace MessageBird.Objects
{
    internal interface IIdentifiable<out T>
    {
        T Id { get; }
    }
}
