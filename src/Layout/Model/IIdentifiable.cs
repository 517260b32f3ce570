/*
 * Contract for objects that expose a Guid identifier through a read-only Id.
 */
using System;

namespace Brimerel.MIP.UI.SessionModule.Layout.Model
{
    public interface IIdentifiable
    {
        Guid Id { get; }
    }
}
