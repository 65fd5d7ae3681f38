/*
 * Collects the details for a problem report: company name, e-mail, serial number, firmware and
 * software versions, and a problem description.
 */
namespace Pridanex.HRSoft.Framework.Common.Interfaces.Entities
{
    public interface IPridanexLogInfoEntity : IBaseEntity
    {
        #region Properties

        string CompanyName { get; set; }

        string EmailAdress { get; set; }

        string FirmwareVersion { get; set; }

        string ProblemDescription { get; set; }

        string SerialNumber { get; set; }

        string SoftwareVersion { get; set; }

        #endregion
    }
}
