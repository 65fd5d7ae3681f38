using System;

namespace HR600DemoAppUEye.Processing
{
    /// <summary>
    /// State of the template teach-in data. The three single flags are set by
    /// MatchingTemplateDataManager.RefreshTemplateDataState; the User* values are their
    /// combinations that decide the teach-in button.
    /// </summary>
    [Flags]
    public enum MatchingTemplateDataInformations
    {
        Nothing = 0,
        DataReadyForUsage = 1,
        DataCanBeChanged = 2,
        DataReadyForTeaching = 4,

        UserCanOnlyTeach = DataCanBeChanged | DataReadyForTeaching,
        UserCanOnlyDelete = DataCanBeChanged | DataReadyForUsage,
        UserCanTeachAndDelete = DataCanBeChanged | DataReadyForTeaching | DataReadyForUsage
    }
}
