namespace VBXSE
{
    /// <summary>
    /// Plays numberOfFrames textures of its sprite's list, starting at firstFrame, msPerFrame each,
    /// and loops.
    /// </summary>
    public class Animation
    {
        public string name;
        public string firstFrame;
        public int numberOfFrames;
        public float msPerFrame;

        public Animation(string name, string firstFrame, int numberOfFrames, float msPerFrame)
        {
            this.name = name;
            this.firstFrame = firstFrame;
            this.numberOfFrames = numberOfFrames;
            this.msPerFrame = msPerFrame;
        }
    }
}
