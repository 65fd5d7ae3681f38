/*
 * Defines the data-layer contract for reading and writing command lists, recipes and cross-link
 * tables as XML files. Load methods fill a Commands or CrossLinks object that the caller supplies
 * and report success as a bool. Save methods take that object plus the name of the file to write.
 */
using System.Collections.Generic;
using Pridanex.Base;

namespace Pridanex.Voidless.DL
{
// Interface for DataLayer
    public interface IVoidlessDl
    {
        string InitCommandsFileName { get; set; }
        string RecipeCommandsFileName { get; set; }
        string StartCommandsFileName { get; set; }

        List<string> GetAllRecipes(); // get all recipes to select

        bool DeleteRecipeData(ref Commands recipeData); // deletes recipe with name in recipeData
        bool LoadInitCommands(ref Commands fileData);

        bool LoadRecipeCommands(ref Commands fileData, string recipeName);

        bool LoadStartCommands(ref Commands fileData);

        bool LoadCrossLinkTableCommands(ref CrossLinks fileData, string crossLinkTableName);

        bool SaveRecipeData(ref Commands recipeCommands, string recipeName);

        /// <summary>
        /// Appends a placeholder entry to the passed object rather than writing any file.
        /// </summary>
        bool AddDefaultRecipeParameter(ref Commands recipeCommands);

        int AddDefaultCrossLinkTableParameter(ref CrossLinks crossLinkParameter); // returns index of added entry
        bool SaveCrossLinkTable(ref CrossLinks crossLinkTableCommands, string crossLinkTableName);
    }
}
