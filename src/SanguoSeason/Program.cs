namespace SanguoSeason
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            using (var game = new Game1())
                game.Run();
        }
    }
}
