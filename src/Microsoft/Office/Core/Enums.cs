/*
 * Local definitions of three Office core COM enumerations. The TypeIdentifier attribute gives each
 * one the type-library GUID and full name, so the runtime treats it as the same type as Office's
 * own definition.
 */
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
  [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoSyncEventType")]
  public enum MsoSyncEventType
  {
    msoSyncEventDownloadInitiated,
    msoSyncEventDownloadSucceeded,
    msoSyncEventDownloadFailed,
    msoSyncEventUploadInitiated,
    msoSyncEventUploadSucceeded,
    msoSyncEventUploadFailed,
    msoSyncEventDownloadNoChange,
    msoSyncEventOffline,
  }

  [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoTriState")]
  public enum MsoTriState
  {
    /// <summary>
    /// COM true is -1, so checks such as IsFullScreen == msoTrue compare against -1, not 1.
    /// </summary>
    msoTrue = -1, // 0xFFFFFFFF
    msoFalse = 0,
    msoCTrue = 1,
    msoTriStateToggle = -3, // 0xFFFFFFFD
    msoTriStateMixed = -2, // 0xFFFFFFFE
  }

  [TypeIdentifier("2df8d04c-5bfa-101b-bde5-00aa0044de52", "Microsoft.Office.Core.MsoMenuAnimation")]
  public enum MsoMenuAnimation
  {
    msoMenuAnimationNone,
    msoMenuAnimationRandom,
    msoMenuAnimationUnfold,
    msoMenuAnimationSlide,
  }
}
