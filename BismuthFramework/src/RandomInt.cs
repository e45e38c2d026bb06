namespace Bismuth.Framework
{
    /// <summary>
    /// A range of ints (Min and Max both included) that gives a random value on each GetValue.
    /// </summary>
    public class RandomInt
    {
        public int Min { get; set; }
        public int Max { get; set; }

        public int GetValue()
        {
            return RandomHelper.Next(Min, Max + 1);
        }
    }
}
