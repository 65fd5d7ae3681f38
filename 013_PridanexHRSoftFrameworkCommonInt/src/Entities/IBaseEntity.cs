/*
 * Base contract that the entity interfaces extend: a Guid ID, a HasChanged flag, and members to
 * clone, compare, validate and round-trip an entity through a string.
 */
using System;

namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IBaseEntity
    {
        #region Properties

        bool HasChanged { get; set; }

        Guid ID { get; set; }

        #endregion

        #region Methods

        object Clone();

        object Deserialize(string serialized);

        bool IsEqual(IBaseEntity compare);
        bool IsValid();

        string Serialize();

        #endregion
    }
}
