/*
 * Describes an object exposing a State plus three separate decorator events, each carrying
 * DecoratorEventArgs.
 */
using System;
namespace Talrenix.Imaging
{
    public interface IDecorator
    {
        State State { get; }

        event EventHandler<DecoratorEventArgs> Decorators;
        event EventHandler<DecoratorEventArgs> PreDecorators;
        event EventHandler<DecoratorEventArgs> PostDecorators;
    }
}
