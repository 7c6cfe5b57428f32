// Plain stand-in for the host platform's media management. Rendering and image processing hand
// their input back unchanged; only the raster exporter really encodes, with WPF's TIFF or BMP
// encoder. The media that the stand-in devices acquire (a blank raster image, a volume) are kept
// in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using OwsCore.Business.MediaManagement.Contracts;
using OwsCore.Business.MediaManagement.Contracts.Filters;
using OwsCore.Business.MediaManagement.Contracts.ImportExport;
using OwsCore.Business.MediaManagement.Contracts.MediaBase;
using OwsCore.Business.MediaManagement.Contracts.MediaFrame.Base;
using OwsCore.Business.Model.Contracts.MediaBaseDescriptor;
using OwsCore.Tools.Extensions.Media;
using OwsCore.Tools.Extensions.Media.Contracts;
using OwsCore.Tools.Types;

namespace OwsCore.Tools.Extensions.Media
{
    /// <summary>
    /// A classic take type is the regio followed by the two-character type, e.g. "11" + "X?"
    /// gives "11X?". A type starting with 'X' is a take of single teeth.
    /// </summary>
    public static class ClassicTakeTypeHelper
    {
        private const int TypeLength = 2;

        public static bool IsToothType(string type)
        {
            return type != null && type.Length == TypeLength && type[0] == 'X';
        }

        public static string GetRegio(string classicTakeType)
        {
            return classicTakeType.Substring(0, Math.Max(0, classicTakeType.Length - TypeLength));
        }

        public static string GetType(string classicTakeType)
        {
            return classicTakeType.Substring(Math.Max(0, classicTakeType.Length - TypeLength));
        }
    }

    public static class DDMediaTypeConverter
    {
        internal const string LogicalNamePrefix = "DD.ClassicTakeType.";

        public static string GetBaseLogicalNameForClassicTakeTypeOrder(string classicTakeType)
        {
            return LogicalNamePrefix + classicTakeType;
        }
    }

    public static class RasterImageExtensions
    {
        public static IRasterImage Rotate(this IRasterImage image, int rotation)
        {
            return image;
        }
    }
}

namespace OwsCore.Tools.Extensions.Media.Contracts
{
    public interface IRasterImageHeader
    {
        PixelFormat Format { get; }
        int PixelWidth { get; }
        int PixelHeight { get; }
    }

    public interface IRasterImage
    {
        IRasterImageHeader Header { get; }
        byte[] PixelData { get; }
    }
}

namespace OwsCore.Tools.Extensions.Memory
{
    public class MemCostToken
    {
    }
}

namespace OwsCore.Tools.Types
{
    public enum Alignment2D
    {
        CenterCenter
    }
}

namespace OwsCore.Tools.TextRendering
{
    public class TextAnnotationItem
    {
        public TextAnnotationItem(string text, Alignment2D alignment, Point position)
        {
        }
    }

    /// <summary>
    /// Renders nothing: the canvas has the given size and no pixels.
    /// </summary>
    public class TextRenderer
    {
        public TextRenderer(TextAnnotationItem item, PixelFormat format, int pixelWidth, int pixelHeight)
        {
            Width = pixelWidth;
            Height = pixelHeight;
            Pixels = new byte[0];
        }

        public byte[] Pixels { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
    }
}

namespace OwsCore.Business.Model.Contracts.MediaBaseDescriptor
{
    public interface IMediaBaseDescriptorModel
    {
        string ClassicTakeType { get; }
    }

    public interface IMediaBaseDescriptorManager
    {
        IMediaBaseDescriptorModel GetByLogicalName(string logicalName);
    }
}

namespace OwsCore.Business.Model.MediaBaseDescriptor
{
    /// <summary>
    /// Knows the descriptors of classic take types by the logical names DDMediaTypeConverter
    /// builds; any other name gives null.
    /// </summary>
    public class MediaBaseDescriptorManager : IMediaBaseDescriptorManager
    {
        public IMediaBaseDescriptorModel GetByLogicalName(string logicalName)
        {
            return logicalName.StartsWith(DDMediaTypeConverter.LogicalNamePrefix)
                ? new Descriptor { ClassicTakeType = logicalName.Substring(DDMediaTypeConverter.LogicalNamePrefix.Length) }
                : null;
        }

        private class Descriptor : IMediaBaseDescriptorModel
        {
            public string ClassicTakeType { get; set; }
        }
    }
}

namespace OwsCore.Business.MediaManagement.Contracts
{
    public interface IMediaDisplayer
    {
    }

    public interface IMediaManager
    {
        IMediaBaseModel LoadTree(IMediaBaseModel model);
        T GetMediaModel<T>(Guid mediaGuid);
    }

    public interface IMediaSummary
    {
        Guid Guid { get; }
        Guid? OrderGuid { get; }
    }

    public interface IMediaSummarySet
    {
        IEnumerable<IMediaSummary> Summaries { get; }
    }

    public interface IMediaSummaryGateway
    {
        IMediaSummarySet GetSummarySet(IEnumerable<Guid> media);
    }
}

namespace OwsCore.Business.MediaManagement
{
    /// <summary>
    /// Keeps the media that the stand-in devices store, each with its order, in memory in one
    /// store that all instances share. A stored tree is whole, so loading hands it back.
    /// </summary>
    public class MediaManager : IMediaManager, IMediaSummaryGateway
    {
        private static readonly Dictionary<Guid, StoredMedium> StoredMedia = new Dictionary<Guid, StoredMedium>();

        public void Store(IMediaBaseModel medium, Guid orderGuid)
        {
            StoredMedia[medium.Guid] = new StoredMedium { Guid = medium.Guid, OrderGuid = orderGuid, Medium = medium };
        }

        public IMediaBaseModel LoadTree(IMediaBaseModel model)
        {
            return model;
        }

        /// <summary>
        /// The stored medium of that guid if it is a T, else default.
        /// </summary>
        public T GetMediaModel<T>(Guid mediaGuid)
        {
            StoredMedium stored;
            return StoredMedia.TryGetValue(mediaGuid, out stored) && stored.Medium is T medium ? medium : default(T);
        }

        /// <summary>
        /// The summaries of the stored media among the given guids; unknown guids are left out.
        /// </summary>
        public IMediaSummarySet GetSummarySet(IEnumerable<Guid> media)
        {
            return new SummarySet { Summaries = media.Where(StoredMedia.ContainsKey).Select(guid => StoredMedia[guid]).ToList() };
        }

        private class StoredMedium : IMediaSummary
        {
            public Guid Guid { get; set; }
            public Guid? OrderGuid { get; set; }
            public IMediaBaseModel Medium { get; set; }
        }

        private class SummarySet : IMediaSummarySet
        {
            public IEnumerable<IMediaSummary> Summaries { get; set; }
        }
    }

    /// <summary>
    /// Plain stand-in medium of an order, as the stand-in devices acquire it: its acquisition info
    /// holds no details and it has no children unless a subclass gives it some.
    /// </summary>
    public abstract class StandInMediaModel : IMediaBaseModel
    {
        protected StandInMediaModel(IMediaBaseDescriptorModel descriptor)
        {
            Guid = Guid.NewGuid();
            MediaDescriptor = descriptor;
            AcquisitionInfo = new AcquisitionInfoWithoutDetails();
            Children = Enumerable.Empty<IMediaBaseModel>();
        }

        public Guid Guid { get; private set; }
        public abstract IMediaBaseModelRoot RootNode { get; }
        public IEnumerable<IMediaBaseModel> Children { get; protected set; }
        public IAcquisitionInfo AcquisitionInfo { get; private set; }
        public IMediaBaseDescriptorModel MediaDescriptor { get; private set; }

        private class AcquisitionInfoWithoutDetails : IAcquisitionInfo
        {
            public IMediaFrameConfiguration MediaFrameConfiguration
            {
                get { return null; }
            }

            public IGeneralAcquisitionInfo General
            {
                get { return null; }
            }
        }
    }

    /// <summary>
    /// A blank raster image that is its own root: zeroed Gray16 pixels, not rotated.
    /// </summary>
    public class BlankRasterImageModel : StandInMediaModel, IRasterImageModel, IMediaBaseModelRoot, IRasterImageSourceInstance
    {
        public BlankRasterImageModel(IMediaBaseDescriptorModel descriptor, int pixelWidth, int pixelHeight) : base(descriptor)
        {
            RasterImage = new BlankRasterImage(pixelWidth, pixelHeight);
        }

        public override IMediaBaseModelRoot RootNode
        {
            get { return this; }
        }

        public int Rotation
        {
            get { return 0; }
        }

        public IRasterImage RasterImage { get; private set; }

        public IRasterImageSourceInstance GetDefaultSourceInstance()
        {
            return this;
        }

        private class BlankRasterImage : IRasterImage, IRasterImageHeader
        {
            public BlankRasterImage(int pixelWidth, int pixelHeight)
            {
                PixelWidth = pixelWidth;
                PixelHeight = pixelHeight;
                PixelData = new byte[pixelWidth * pixelHeight * Format.BitsPerPixel / 8];
            }

            public IRasterImageHeader Header
            {
                get { return this; }
            }

            public byte[] PixelData { get; private set; }

            public PixelFormat Format
            {
                get { return PixelFormats.Gray16; }
            }

            public int PixelWidth { get; private set; }
            public int PixelHeight { get; private set; }
        }
    }

    /// <summary>
    /// An acquired volume: a root whose one child is the volume.
    /// </summary>
    public class VolumeMediaModel : StandInMediaModel, IMediaBaseModelRoot
    {
        public VolumeMediaModel(IMediaBaseDescriptorModel descriptor) : base(descriptor)
        {
            Children = new IMediaBaseModel[] { new VolumeModel(this, descriptor) };
        }

        public override IMediaBaseModelRoot RootNode
        {
            get { return this; }
        }

        private class VolumeModel : StandInMediaModel, IVolumeModel
        {
            private readonly IMediaBaseModelRoot _root;

            public VolumeModel(IMediaBaseModelRoot root, IMediaBaseDescriptorModel descriptor) : base(descriptor)
            {
                _root = root;
            }

            public override IMediaBaseModelRoot RootNode
            {
                get { return _root; }
            }
        }
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.MediaBase
{
    public interface IGeneralAcquisitionInfo
    {
        string Region { get; }
        string TakeType { get; }
        int ExposureTime { get; }
        int XRayTubeCurrent { get; }
        double XRayTubeVoltage { get; }
        string CameraSerial { get; }
    }

    public interface IAcquisitionInfo
    {
        IMediaFrameConfiguration MediaFrameConfiguration { get; }
        IGeneralAcquisitionInfo General { get; }
    }

    public interface IMediaBaseModel
    {
        Guid Guid { get; }
        IMediaBaseModelRoot RootNode { get; }
        IEnumerable<IMediaBaseModel> Children { get; }
        IAcquisitionInfo AcquisitionInfo { get; }
        IMediaBaseDescriptorModel MediaDescriptor { get; }
    }

    public interface IMediaBaseModelRoot : IMediaBaseModel
    {
    }

    public interface IRasterImageSourceInstance
    {
        IRasterImage RasterImage { get; }
    }

    public interface IRasterImageModel : IMediaBaseModel
    {
        int Rotation { get; }
        IRasterImageSourceInstance GetDefaultSourceInstance();
    }

    public interface IScanModel
    {
    }

    public interface IVolumeModel
    {
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.MediaBase.MediaSummaryExtensions.MediaSummaryContainer.Types
{
    public interface IMediaSummaryContainer
    {
    }

    public interface IVolumeContainer
    {
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.Extensions
{
    public static class MediaBaseModelExtensions
    {
        /// <summary>
        /// The model and all models below it, depth first, each parent before its children.
        /// </summary>
        public static IEnumerable<IMediaBaseModel> GetSelfAndAllChildrenModels(this IMediaBaseModel model)
        {
            return new[] { model }.Concat(model.Children.SelectMany(GetSelfAndAllChildrenModels));
        }

        public static IEnumerable<IMediaBaseModel> MeAndDescendants(this IMediaBaseModelRoot root)
        {
            return root.GetSelfAndAllChildrenModels();
        }
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.MediaFrame
{
    public interface IMediaFrameFactory
    {
    }

    public interface IMediaFrameRasterImageModel
    {
    }

    public interface IMediaFrameVol3DModel
    {
    }

    public interface IMediaFrameVolPanoramaModel
    {
    }

    public interface IMediaFrameVolSliceProjection
    {
    }

    public enum MFType
    {
    }

    public enum MFTypePlanar
    {
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.MediaFrame.Base
{
    public interface IMediaFrameConfiguration
    {
        IEnumerable<IViewFilterParameter> ViewFilterParameter { get; }
        int? Brightness { get; }
        int? Contrast { get; }
    }

    public interface IMediaFrameModel
    {
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.Viewset
{
    public interface IViewsetRepository
    {
    }
}

namespace OwsCore.Data.Dto.Viewsets
{
    public class ViewsetDto
    {
    }

    public class ViewBoxDto
    {
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.Filters
{
    public interface IViewFilterParameter
    {
    }

    public interface IViewFilter
    {
    }

    public interface IFilterLocator
    {
        IViewFilter TryGetViewFilterInstance(IViewFilterParameter parameter);
    }

    public interface IOwsDataFilterPlugin
    {
    }

    public interface IOwsFilterFactory<T>
    {
    }
}

namespace OwsCore.Business.MediaManagement.Filters
{
    /// <summary>
    /// No filter plug-ins are installed, so no parameter finds a filter.
    /// </summary>
    public class FilterLocator : IFilterLocator
    {
        public IViewFilter TryGetViewFilterInstance(IViewFilterParameter parameter)
        {
            return null;
        }
    }

    public static class ViewFilterExtensions
    {
        public static IRasterImage ApplyViewFilters(this IEnumerable<IViewFilter> filters, IRasterImage image)
        {
            return image;
        }
    }
}

namespace OwsCore.Business.MediaManagement.Rendering
{
    public class BCGProcessor
    {
        private readonly IRasterImage _image;

        public BCGProcessor(IRasterImage image, int brightness, int contrast, int gamma)
        {
            _image = image;
        }

        public IRasterImage Process()
        {
            return _image;
        }
    }

    public class LRMarkerProcessor
    {
        public LRMarkerProcessor(IRasterImageModel model, IRasterImage image)
        {
            RasterImage = image;
        }

        public IRasterImage RasterImage { get; private set; }
    }

    public class RasterImageCompositor
    {
        private readonly IRasterImage _image;

        public RasterImageCompositor(IRasterImage image)
        {
            _image = image;
        }

        public void Blend(byte[] pixels, int x, int y, int width, int height)
        {
        }

        public IRasterImage CreateSnapshot()
        {
            return _image;
        }
    }
}

namespace OwsCore.Business.MediaManagement.Contracts.ImportExport
{
    public interface IImporterExporterLocator
    {
        object GetExporter(string formatPostfix);
    }

    public interface IRasterImageFileExporter
    {
        Stream Export(byte[] pixelData, IRasterImageHeader header, string formatPostfix, IRasterImageModel model, bool withOverlays);
    }
}

namespace OwsCore.Business.MediaManagement.ImportExport
{
    public class ImporterExporterLocator : IImporterExporterLocator
    {
        /// <summary>
        /// The raster exporter serves ".tif" and ".bmp"; other formats have no exporter.
        /// </summary>
        public object GetExporter(string formatPostfix)
        {
            return formatPostfix == ".tif" || formatPostfix == ".bmp" ? new RasterImageFileExporter() : null;
        }
    }

    /// <summary>
    /// Encodes the pixels as a TIFF, or a BMP for ".bmp", into a stream positioned at its start.
    /// Indexed8 pixels get a gray palette.
    /// </summary>
    public class RasterImageFileExporter : IRasterImageFileExporter
    {
        public Stream Export(byte[] pixelData, IRasterImageHeader header, string formatPostfix, IRasterImageModel model, bool withOverlays)
        {
            var stride = (header.PixelWidth * header.Format.BitsPerPixel + 7) / 8;
            var palette = header.Format == PixelFormats.Indexed8 ? BitmapPalettes.Gray256 : null;
            var bitmap = BitmapSource.Create(header.PixelWidth, header.PixelHeight, 96, 96, header.Format, palette, pixelData, stride);
            BitmapEncoder encoder = formatPostfix == ".bmp" ? (BitmapEncoder)new BmpBitmapEncoder() : new TiffBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            var stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;
            return stream;
        }
    }
}
