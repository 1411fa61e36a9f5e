namespace WELDAZO
{
    /// <summary>
    /// The broadcast manager lives for one game: GameStateManager.StartGame creates it and
    /// World.UnloadWorld cleans it up.
    /// </summary>
    public class Broadcastmanager
    {
        private static Broadcastmanager instance;

        public static bool HasInstance => instance != null;

        public static void Init()
        {
            instance = new Broadcastmanager();
        }

        public static void Cleanup()
        {
            instance = null;
        }
    }
}
