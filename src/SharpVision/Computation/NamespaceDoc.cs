namespace SharpVision.Computation
{
    /// <summary>
    /// This namespace contains classes representing some more
    /// complex image processing methods, such as features detections,
    /// data clustering, segmentation and others.
    /// </summary>
    /// <exclude />
    class NamespaceDoc
    {
    }
}
