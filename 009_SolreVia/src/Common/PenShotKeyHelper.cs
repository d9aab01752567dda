/*
 * Cycles the current cursor mode and announces the change. ChangePenStatus moves
 * Constant.curStatus from Cursor to Pen, to Eraser and back to Cursor, and sends any other value
 * to Cursor. It then raises StatusChanged on the single lazily created Instance, so subscribers
 * must attach through Instance.
 */
using System;


namespace SolreVia.Common
{
    public class PenShotKeyHelper
    {
        private static PenShotKeyHelper _instance;

        private PenShotKeyHelper() { }

        public static PenShotKeyHelper Instance
        {
            get
            {
                return _instance ?? (_instance = new PenShotKeyHelper());
            }
        }

        public event Action<Enum.CursorStatus> StatusChanged;

        public static void ChangePenStatus()
        {
            var status = GetNewStatus();
            Constant.curStatus = status;
            Instance.StatusChanged?.Invoke(status);
        }
        private static Enum.CursorStatus GetNewStatus()
        {
            switch (Constant.curStatus)
            {
                case Enum.CursorStatus.Pen:
                    return Enum.CursorStatus.Eraser;
                case Enum.CursorStatus.Cursor:
                    return Enum.CursorStatus.Pen;
                case Enum.CursorStatus.Eraser:
                    return Enum.CursorStatus.Cursor;
                default:                    
                    return Enum.CursorStatus.Cursor;
            }
        }
    }

}
