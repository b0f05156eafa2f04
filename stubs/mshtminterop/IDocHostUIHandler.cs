// Stand-in for the MSHTML COM interop (mshtminterop): Internet Explorer's document host interfaces,
// which are COM and not here. It declares only what AgentWindow implements and what the browser
// stand-in (stubs/AxSHDocVw) calls; nothing here talks to COM.
using System;

namespace mshtminterop
{
    public interface IDataObject { }
    public interface IDropTarget { }
    public interface IOleInPlaceUIWindow { }
    public interface IOleInPlaceActiveObject { }
    public interface IOleCommandTarget { }
    public interface IOleInPlaceFrame { }

    public struct _DOCHOSTUIINFO
    {
        public uint dwFlags;
    }

    public struct tagRECT { }

    public struct tagPOINT
    {
        public int x;
        public int y;
    }

    public struct tagMSG { }

    public interface IDocHostUIHandler
    {
        void ShowContextMenu(uint dwID, ref tagPOINT ppt, object pcmdtReserved, object pdispReserved);
        void GetHostInfo(ref _DOCHOSTUIINFO pInfo);
        void ShowUI(uint dwID, IOleInPlaceActiveObject pActiveObject, IOleCommandTarget pCommandTarget, IOleInPlaceFrame pFrame, IOleInPlaceUIWindow pDoc);
        void HideUI();
        void UpdateUI();
        void EnableModeless(int fEnable);
        void OnDocWindowActivate(int fActivate);
        void OnFrameWindowActivate(int fActivate);
        void ResizeBorder(ref tagRECT prcBorder, IOleInPlaceUIWindow pUIWindow, int fRameWindow);
        void TranslateAccelerator(ref tagMSG lpmsg, ref Guid pguidCmdGroup, uint nCmdID);
        void GetOptionKeyPath(out string pchKey, uint dw);
        void GetDropTarget(IDropTarget pDropTarget, out IDropTarget ppDropTarget);
        void GetExternal(out object ppDispatch);
        void TranslateUrl(uint dwTranslate, ref ushort pchURLIn, IntPtr ppchURLOut);
        void FilterDataObject(IDataObject pDO, out IDataObject ppDORet);
    }

    public interface ICustomDoc
    {
        void SetUIHandler(IDocHostUIHandler pUIHandler);
    }
}
