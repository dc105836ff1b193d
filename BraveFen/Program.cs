/*
 * Entry point: runs one BraveFen game and disposes it when its loop ends.
 */
namespace BraveFen
{
    public static class Program
    {
        static void Main()
        {
            using (BraveFen game = new BraveFen())
            {
                game.Run();
            }
        }
    }
}
