// Stand-in for the Unity player: plays Unity's part and starts the game.
namespace Player
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            return 0;
        }
    }
}
