using System.Collections.Generic;
using Pridanex.Base;
using Pridanex.Voidless.DL;

namespace Pridanex.Voidless.BL
{
    /// <summary>
    /// Class for the dataaccess belonging to the parameterization.
    /// </summary>
    public class Recipe
    {
        /// <summary>
        /// Variable for accessing the data access layer which has access to the local data
        /// </summary>
        private readonly IVoidlessDl _dal;

        /// <summary>
        /// Constructor variable, to get access to the dataaccess layer.
        /// </summary>
        public Recipe()
        {
            // Every Recipe builds its own VoidlessDl instance, so two Recipe objects do not share
            // data-layer state.
            _dal = new VoidlessDl();
        }

        /// <summary>
        /// Gets or sets the recipe filename  of the actual recipe parameterize.
        /// </summary>
        /// <value>
        /// The name of the recipe.
        /// </value>
        public string RecipeName { get; set; }

        /// <summary>
        /// Returns a list with all recipe names which are available in the actual data location.
        /// </summary>
        /// <returns>Returns all recipe names of the location in a string list. Information by Database=name and Autofile= name-of-the-recipefile</returns>
        public List<string> GetAllRecipes()
        {
            return _dal.GetAllRecipes();
        }

        /// <summary>
        /// Saves the recipes with the actual commands.
        /// </summary>
        /// <param name="recipeCommands">The commands which should be saved.</param>
        /// <param name="recipeSaveName">Absolute name of the recipe filename.</param>
        /// <returns>Returns true, when the save was working.</returns>
        public bool SaveRecipes(ref Commands recipeCommands, string recipeSaveName)
        {
            // The && short-circuits: null commands return false without calling the data layer.
            // False therefore means either null input or a failed save.
            return recipeCommands != null && _dal.SaveRecipeData(ref recipeCommands, recipeSaveName);
        }

        /// <summary>
        /// Load the default Densitan Recipe commands.
        /// </summary>
        /// <param name="recipeCommands">The commands where the default commands will be stored.</param>
        /// <returns>Returns true, when the load was working.</returns>
        public bool AddDefaultRecipeParameter(ref Commands recipeCommands)
        {
            // The default parameters are written into the passed commands. A null argument returns
            // false without calling the data layer.
            return recipeCommands != null && _dal.AddDefaultRecipeParameter(ref recipeCommands);
        }

        /// <summary>
        /// Deletes the recipe data belonging to the given commands.
        /// </summary>
        /// <param name="recipePara">The recipe commands to delete</param>
        /// <returns>Returns true, when the delete was working.</returns>
        public bool DeleteRecipes(ref Commands recipePara)
        {
            return recipePara != null && _dal.DeleteRecipeData(ref recipePara);
        }

        /// <summary>
        /// Loads the recipe commands from the DataLayer.
        /// </summary>
        /// <param name="recipeCommands">The recipe commands.</param>
        /// <param name="recipeFileName">Name of the recipe file</param>
        /// <returns>Returns true when load was working.</returns>
        public bool LoadRecipes(ref Commands recipeCommands, string recipeFileName)
        {
            {
                // Only this loader also checks the file name for null. With a null name or null
                // commands the data layer is never called and false is returned.
                return recipeFileName != null && recipeCommands != null && _dal.LoadRecipeCommands(ref recipeCommands, recipeFileName);
            }
        }

        /// <summary>
        /// Gets the initialisation commands for the voidless initialisation.
        /// </summary>
        /// <param name="initCommands">The initialisation commands.</param>
        /// <returns>Returns true when load was working.</returns>
        public bool VoidlessInit(ref Commands initCommands)
        {
            // A null argument returns false, the same result as a failed load, so callers cannot
            // tell the two apart.
            return initCommands != null && _dal.LoadInitCommands(ref initCommands);
        }

        /// <summary>
        /// Gets the start up commands for starting the module.
        /// </summary>
        /// <param name="startCommands">The start up commands.</param>
        /// <returns>Returns true when load was working.</returns>
        public bool VoidlessStart(ref Commands startCommands)
        {
            return startCommands != null && _dal.LoadStartCommands(ref startCommands);
        }

        /// <summary>
        /// Loads the named cross-link table into the given table. Returns false when the table is
        /// null or the data layer reports failure.
        /// </summary>
        public bool LoadCrossLinkTable(ref CrossLinks crossLinkTableCommands, string crossLinkTableName)
        {
            // Only the table is checked for null. The name goes to the data layer as given.
            return crossLinkTableCommands != null && _dal.LoadCrossLinkTableCommands(ref crossLinkTableCommands, crossLinkTableName);
        }

        /// <summary>
        /// Saves the given cross-link table under the given name. Returns false when the table is
        /// null or the data layer reports failure.
        /// </summary>
        public bool SaveCrossLinkTable(ref CrossLinks crossLinkTableCommands, string crossLinkTableName)
        {
            return crossLinkTableCommands != null && _dal.SaveCrossLinkTable(ref crossLinkTableCommands, crossLinkTableName);
        }
    }
}
