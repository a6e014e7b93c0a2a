/*
 * Stands in for two Windows calls that MeshView.BuildFont P/Invokes: wglUseFontBitmaps
 * (opengl32) and SelectObject (GDI32.DLL). Built into libwglfont.so by native.targets and mapped
 * by the dllmaps in SmartLayout.exe.config. Under X11 the display lists come from an X font,
 * through glXUseXFont in the current GLX context; the DC and the selected font are ignored.
 */
#include <X11/Xlib.h>
#include <GL/gl.h>
#include <GL/glx.h>

/* Bold, like BuildFont's Arial, from Debian's xfonts-base; "fixed" is always there. */
static const char *fontNames[] = { "-misc-fixed-bold-r-normal--13-*-*-*-*-*-iso8859-1", "fixed" };

/* Width by which the glyph of character c moves the raster position. */
static int Advance(XFontStruct *font, unsigned int c)
{
    if (font->per_char != NULL && c >= font->min_char_or_byte2 && c <= font->max_char_or_byte2)
    {
        return font->per_char[c - font->min_char_or_byte2].width;
    }
    return font->max_bounds.width;
}

/*
 * Fills the display lists listBase .. listBase + count - 1 with the bitmaps of characters
 * first .. first + count - 1. Returns 0 when no GLX context is current or no font loads.
 */
int wglUseFontBitmaps(void *hdc, unsigned int first, unsigned int count, unsigned int listBase)
{
    Display *display = glXGetCurrentDisplay();
    XFontStruct *font = NULL;
    unsigned int i;
    GLubyte noBits = 0;

    if (display == NULL)
    {
        return 0;
    }
    for (i = 0; i < sizeof(fontNames) / sizeof(fontNames[0]) && font == NULL; i++)
    {
        font = XLoadQueryFont(display, fontNames[i]);
    }
    if (font == NULL)
    {
        return 0;
    }
    for (i = 0; i < count; i++)
    {
        glXUseXFont(font->fid, (int)(first + i), 1, (int)(listBase + i));
        if (glGetError() != GL_NO_ERROR)
        {
            /* Mesa fails on glyphs with an empty bitmap, such as the space, and leaves the list
             * empty: such a list must still move the raster position on by the glyph's width. */
            glNewList(listBase + i, GL_COMPILE);
            glBitmap(0, 0, 0.0f, 0.0f, (float)Advance(font, first + i), 0.0f, &noBits);
            glEndList();
        }
    }
    XFreeFont(display, font);
    return 1;
}

/*
 * No GDI state to change: the font is chosen by wglUseFontBitmaps, so this returns the object it
 * is given, which BuildFont later passes back as the "previous" font.
 */
void *SelectObject(void *hdc, void *obj)
{
    return obj;
}
