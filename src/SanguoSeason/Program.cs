/*
 * Runs the game, first switching the product name when the first argument is CreatorsSeason.
 */
namespace SanguoSeason
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Any other argument, or none, keeps the default product name.
            if (args.Length > 0 && args[0] == "CreatorsSeason")
                SeasonBase.Product = args[0];
            using (var game = new Game1())
                game.Run();
        }
    }
}
