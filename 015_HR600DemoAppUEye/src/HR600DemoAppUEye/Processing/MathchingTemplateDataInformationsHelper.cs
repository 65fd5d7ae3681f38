/*
 * Extension methods on MatchingTemplateDataInformations: one turns a value into the GUI commands
 * to send, and two set, clear or test individual flags so callers need not write the bit
 * operations themselves.
 */
using Pridanex.HR600.BusinessLayer.Enums;
using System.Collections.Generic;

namespace HR600DemoAppUEye.Processing
{
    public static class MathchingTemplateDataInformationsHelper
    {
        /// <summary>
        /// Looked up by exact value, so a combination that is not listed here, such as two flags
        /// together, is not found.
        /// </summary>
        private readonly static Dictionary<MatchingTemplateDataInformations, GuiCommands> GuiCommandsMapping = new Dictionary<MatchingTemplateDataInformations, GuiCommands>
            {
                { MatchingTemplateDataInformations.UserCanTeachAndDelete, GuiCommands.ShowCheckedTeachIn },
                { MatchingTemplateDataInformations.UserCanOnlyDelete, GuiCommands.ShowCheckedTeachInDisabled },
                { MatchingTemplateDataInformations.UserCanOnlyTeach, GuiCommands.ShowUncheckedTeachIn },
            };

        /// <summary>
        /// Yields lazily, so no lookup happens until the result is enumerated. A mapped value gives
        /// one command; any other value gives both remove commands.
        /// </summary>
        public static IEnumerable<GuiCommands> RecommendGuiCommands(this MatchingTemplateDataInformations information)
        {
            if (GuiCommandsMapping.ContainsKey(information))
            {
                yield return GuiCommandsMapping[information];
            }
            else
            {
                yield return GuiCommands.RemoveUnchechedTeachIn;
                yield return GuiCommands.RemoveCheckedTeachIn;
            }
        }

        /// <summary>
        /// Returns a new value and leaves the argument unchanged: setting flag B on A gives A | B,
        /// and clearing it gives A with only B's bits removed.
        /// </summary>
        public static MatchingTemplateDataInformations SetFlag(this MatchingTemplateDataInformations information, MatchingTemplateDataInformations flag, bool value)
        {
            if (value)
            {
                return information | flag;
            }
            else
            {
                return information & ~flag;
            }
        }

        public static bool IsFlagSet(this MatchingTemplateDataInformations information, MatchingTemplateDataInformations flag)
        {
            // Returns false whenever information is Nothing, whatever flag is asked for, whereas
            // HasFlag alone would report true for IsFlagSet(Nothing, Nothing).
            if (information == MatchingTemplateDataInformations.Nothing)
            {
                return false;
            }

            return information.HasFlag(flag);
        }
    }
}
