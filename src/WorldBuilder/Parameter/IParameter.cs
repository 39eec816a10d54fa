/*
 * A typed handle with an OnValueChanged event passing a T.
 */
using System;

namespace WorldBuilder.Parameter
{
    public interface IParameter<T>
    {
        event Action<T> OnValueChanged;
    }
}
