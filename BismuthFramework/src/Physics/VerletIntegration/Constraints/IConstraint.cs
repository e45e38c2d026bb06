namespace Bismuth.Framework.Physics.VerletIntegration.Constraints
{
    public interface IConstraint
    {
        bool IsEnabled { get; set; }

        /// <summary>
        /// One relaxation pass; inverseIterations is the share of a frame's passes this one is.
        /// </summary>
        void Resolve(float inverseIterations);
    }
}
