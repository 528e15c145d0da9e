/*
 * Describes one unit of work with an id, description, duration and double weight, run
 * synchronously by Invoke.
 */
using System;

namespace Zenlelio.Micro.SuiteInstaller.Core.Interface
{
    public interface ITask
    {
        Guid Id { get; }

        string Description { get; }

        TimeSpan Duration { get; }

        double Weight { get; }

        void Invoke();
    }
}
