/*
 * Object-based interpolation plus a typed variant that redeclares Interpolate with new. The times
 * place the current point between start and end.
 */
namespace Akytos;

public interface IInterpolator
{
    object Interpolate(
        object start,
        object end,
        float startTime,
        float endTime,
        float currentTime
    );
}

public interface IInterpolator<T> : IInterpolator
{
    new T Interpolate(
        T start,
        T end,
        float startTime,
        float endTime,
        float currentTime
    );
}

public enum AnimationBlendMode
{
    Discrete,
    Linear
}
