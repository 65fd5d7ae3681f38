/*
 * Two delegate types: a parameterless callback and a one-argument function.
 */
namespace DorviTro.Core
{
    public delegate void Callback();

    public delegate R Callback<T, R>(T arg);
}
