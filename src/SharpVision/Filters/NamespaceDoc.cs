namespace SharpVision.Filters
{
    using System.Runtime.CompilerServices;

    /// <summary>
    ///     This NamespaceDoc class exists solely to provide Visual Studio Intellisense XML documentation about
    ///     the namespace SharpVision.Filters.  This file does not exist for any other purpose and
    ///     is not used anywhere else in the project.
    /// </summary>
    /// 
    [CompilerGenerated]
    class NamespaceDoc
    {
    }
}
