using System;
using System.Collections.Generic;
using Mivolix.DocumentCaptureCore.ImagingCore;
using Mivolix.Imaging.Filter;


/// <summary>
/// OCR of property class.
/// </summary>
public class OCRProperty : IImageProperty
{
    string m_text;
    Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle m_rcDetect;

    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="text">text</param>
    /// <param name="rcDetect">Detect area</param>
    /// <param name="nMaxLength">Text maximum length</param>
    public OCRProperty(string text, Mivolix.DocumentCaptureCore.ImagingCore.DcRectangle rcDetect, int nMaxLength)
    {
        m_text = text;
        // Example: with 5000 characters and a limit of 3000, nLen is 3000; with 12 characters it
        // is 12. A null text throws here.
        int nLen = (text.Length < nMaxLength) ? m_text.Length : nMaxLength;
        // Only a limit of zero or less changes anything: nLen is then 0 and the text becomes empty
        // instead of Substring failing.
        nLen = (nLen > 0) ? ((m_text.Length < nMaxLength) ? m_text.Length : nMaxLength) : 0;
        m_text = m_text.Substring(0, nLen);
        m_rcDetect = rcDetect;
    }


    /// <summary>
    /// Gets the property data.
    /// </summary>
    /// <param name="keyName"></param>
    /// <returns></returns>
    public virtual Object GetData(string keyName)
    {
        // Keys are matched with a case-sensitive, culture-aware comparison; an unknown key returns
        // null instead of throwing.
        if (String.Compare("Text", keyName) == 0)
        {
            //! The recognized text
            return m_text;
        }
        else if (String.Compare("Rectangle", keyName) == 0)
        {
            //! The drawing information of recognized text
            return m_rcDetect;
        }
        else if (String.Compare("DetectedArea", keyName) == 0)
        {
            //! List of vertex of the text area. Array of DcPoint structure that is clockwise order starting from left-top
            DcPoint pt;
            // The corners are offsets of Location, so a rectangle with zero size yields four equal
            // points.
            DcPoint ptRT = m_rcDetect.Location;
            ptRT.X += m_rcDetect.Width;
            DcPoint ptRB = m_rcDetect.Location;
            ptRB.X += m_rcDetect.Width;
            ptRB.Y += m_rcDetect.Height;
            DcPoint ptLB = m_rcDetect.Location;
            ptLB.Y += m_rcDetect.Height;
            // The order is left-top, right-top, right-bottom, left-bottom, as the comment above
            // states; callers index into this array by position.
            DcPoint[] points = new DcPoint[4];
            pt = m_rcDetect.Location;
            points[0] = pt;
            points[1] = ptRT;
            points[2] = ptRB;
            points[3] = ptLB;
            return points;
        }
        else
            return null;
    }
}
