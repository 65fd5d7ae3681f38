/*
 * Contract for stored objects that bind command parameters and take new ids.
 */
using System.Data;

namespace EvdeNo.SelreVan.Interfaces
{
    public interface ISqlDataObject
    {
        long Id { get; set; }

        void SetAllCommandParameter(IDbCommand command);
        void SetMaxIdPlusOne(IDataReader reader);
    }
}
