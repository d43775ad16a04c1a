/*
 * Pairs a parent directory with the list of its entries. Passing null for either argument throws
 * ArgumentNullException at construction.
 */
namespace MtpFileTransfer.Models.Data.Volumes
{
    public class WpdVolumeFiles(WpdDirectory parentId, List<WpdDirectory> files)
    {
        public WpdDirectory ParentId { get; } = parentId ?? throw new ArgumentNullException(nameof(parentId));
        public List<WpdDirectory> Files { get; } = files ?? throw new ArgumentNullException(nameof(files));
    }
}
