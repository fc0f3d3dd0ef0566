/*
 * A recipe that can be loaded from a file and saved to one; loading reports success.
 */
namespace Gardavan.Data
{
    public abstract class RecipeBase
    {
        public abstract bool ReadRecipeFromFile(string fileName);
        public abstract void WriteRecipeToFile(string fileName);
    }
}
