namespace Zombiez
{
    /// <summary>
    /// The main class.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        static void Main(string[] args) {
            // Disposing the game when Run returns releases its graphics and content.
            using (var game = new Gamez()) {
                game.Run();
            }
        }
    }
}
