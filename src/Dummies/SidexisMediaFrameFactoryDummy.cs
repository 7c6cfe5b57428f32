/*
 * Implements the media frame factory interface without producing any frame. Every capability check
 * answers false, every memory cost estimate is an empty sequence and every create or copy method
 * returns null. Type detection returns default(MFType) and adding annotations does nothing, so no
 * argument is ever read.
 */
using System.Collections.Generic;
using OwsCore.Business.MediaManagement.Contracts.MediaBase;
using OwsCore.Business.MediaManagement.Contracts.MediaBase.MediaSummaryExtensions.MediaSummaryContainer.Types;
using OwsCore.Business.MediaManagement.Contracts.MediaFrame;
using OwsCore.Business.MediaManagement.Contracts.MediaFrame.Base;
using OwsCore.Tools.Extensions.Memory;
using Evvovik.Sidexis.Business.Common.Contracts.MediaFrame;

namespace SIDIIN.Dummies
{
    public class SidexisMediaFrameFactoryDummy : ISidexisMediaFrameFactory
    {
        /// <summary>
        /// Returns default(MFType) for any model; the overload below also ignores the requested
        /// type.
        /// </summary>
        public MFType TryDetermineMFType(IMediaBaseModel baseModel)
        {
            return default(MFType);
        }

        public MFType TryDetermineMFType(IMediaBaseModel baseModel, MFType type)
        {
            return default(MFType);
        }

        /// <summary>
        /// Reports failure and leaves the frame model untouched.
        /// </summary>
        public bool TryChangeMediaFrameType(IMediaFrameModel model, MFType type)
        {
            return false;
        }

        /// <summary>
        /// Like every Can method here, this answers false, so a caller that checks first is told no
        /// before any Create call would return null.
        /// </summary>
        public bool CanCreateFrame(IMediaSummaryContainer mediaSummaryContainer)
        {
            return false;
        }

        public bool CanCreateFrame(IMediaBaseModel model)
        {
            return false;
        }

        /// <summary>
        /// An iterator holding only yield break returns an empty sequence, not null, so summing or
        /// looping over the costs yields nothing.
        /// </summary>
        public IEnumerable<MemCostToken> CalcMemCostCreateFrame(IMediaBaseModel model)
        {
            yield break;
        }

        public IMediaFrameModel CreateFrame(IMediaBaseModel model)
        {
            return null;
        }

        public bool CanCreateFrame(IMediaSummaryContainer mediaSummaryContainer, MFType type)
        {
            return false;
        }

        public bool CanCreateFrame(IMediaBaseModel model, MFType type)
        {
            return false;
        }

        public IEnumerable<MemCostToken> CalcMemCostCreateFrame(IMediaBaseModel model, MFType type)
        {
            yield break;
        }

        public IMediaFrameModel CreateFrame(IMediaBaseModel model, MFType type)
        {
            return null;
        }

        /// <summary>
        /// The raster image methods follow the same pattern: false, no costs and a null frame.
        /// </summary>
        public bool CanCreateRasterImageFrame(IRasterImageModel model)
        {
            return false;
        }

        public IEnumerable<MemCostToken> CalcMemCostCreateRasterImageFrame(IRasterImageModel model)
        {
            yield break;
        }

        public IMediaFrameRasterImageModel CreateRasterImageFrame(IRasterImageModel model)
        {
            return null;
        }

        /// <summary>
        /// Both 3D overloads answer false, whether given a container or a volume model.
        /// </summary>
        public bool CanCreatePerspective3DFrame(IVolumeContainer volumeContainer)
        {
            return false;
        }

        public bool CanCreatePerspective3DFrame(IVolumeModel model)
        {
            return false;
        }

        public IEnumerable<MemCostToken> CalcMemCostCreatePerspective3DFrame(IVolumeModel model)
        {
            yield break;
        }

        public IMediaFrameVol3DModel CreatePerspective3DFrame(IVolumeModel model)
        {
            return null;
        }

        /// <summary>
        /// The planar checks answer false for every MFTypePlanar value.
        /// </summary>
        public bool CanCreatePlanarFrame(IVolumeContainer volumeContainer, MFTypePlanar type)
        {
            return false;
        }

        public bool CanCreatePlanarFrame(IVolumeModel model, MFTypePlanar type)
        {
            return false;
        }

        public IEnumerable<MemCostToken> CalcMemCostCreatePlanarFrame(IVolumeModel model, MFTypePlanar type)
        {
            yield break;
        }

        public IMediaFrameVolSliceProjection CreatePlanarFrame(IVolumeModel model, MFTypePlanar type)
        {
            return null;
        }

        /// <summary>
        /// The panorama checks likewise answer false for containers and volume models.
        /// </summary>
        public bool CanCreatePanoramaFrame(IVolumeContainer volumeContainer)
        {
            return false;
        }

        public bool CanCreatePanoramaFrame(IVolumeModel model)
        {
            return false;
        }

        public IEnumerable<MemCostToken> CalcMemCostCreatePanoramaFrame(IVolumeModel model)
        {
            yield break;
        }

        public IMediaFrameVolPanoramaModel CreatePanoramaFrame(IVolumeModel model)
        {
            return null;
        }

        /// <summary>
        /// Returns null, and the source frame is not read.
        /// </summary>
        public IMediaFrameModel Copy(IMediaFrameModel source)
        {
            return null;
        }

        /// <summary>
        /// Empty body, so the frame gets no annotations.
        /// </summary>
        public void AddDefaultAnnotations(IMediaFrameModel frame)
        {
        }
    }
}
