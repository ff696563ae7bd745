/* Stand-in for the device (coredll): GDI, drawn through libgdiplus, the library Mono's System.Drawing has loaded.
 * Under Mono, Graphics.GetHdc() hands out a libgdiplus graphics as the HDC and Bitmap.GetHbitmap() a libgdiplus
 * bitmap: a DC or bitmap that is not one of the stand-in's handles is used as that object. The stand-in's bitmaps
 * are libgdiplus bitmaps, and a memory DC draws into the bitmap selected into it; a screen DC (GetDC) has no surface
 * (the windows are Mono's) and serves to measure text. Text is laid out, measured and drawn by libgdiplus with the
 * selected font, so extents and metrics agree with what is drawn. */
#include "device.h"
#include <dlfcn.h>
#include <math.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>

#define SCREEN_WIDTH 480
#define SCREEN_HEIGHT 640
#define DPI 96

typedef struct {
    int32_t height, width, escapement, orientation, weight;
    uint8_t italic, underline, strikeOut, charSet, outPrecision, clipPrecision, quality, pitchAndFamily;
    WCHAR faceName[32];
} LOGFONT;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { int32_t x, y, width, height; } RECTI;
typedef struct { float x, y, width, height; } RECTF;
typedef struct { float m[5][5]; } COLORMATRIX;

/* The libgdiplus functions used, looked up in the library; each returns a GpStatus (0: Ok). */
#define GDIPLUS(X) \
    X(GdiplusStartup, (uintptr_t *token, const void *input, void *output)) \
    X(GdipCreateFromHDC, (HANDLE hdc, void **g)) \
    X(GdipGetImageGraphicsContext, (void *image, void **g)) \
    X(GdipDeleteGraphics, (void *g)) \
    X(GdipGraphicsClear, (void *g, uint32_t argb)) \
    X(GdipSetCompositingMode, (void *g, int mode)) \
    X(GdipCreateBitmapFromScan0, (int w, int h, int stride, int format, void *scan0, void **bitmap)) \
    X(GdipDisposeImage, (void *image)) \
    X(GdipGetImageWidth, (void *image, uint32_t *w)) \
    X(GdipGetImageHeight, (void *image, uint32_t *h)) \
    X(GdipBitmapGetPixel, (void *bitmap, int x, int y, uint32_t *argb)) \
    X(GdipCreateSolidFill, (uint32_t argb, void **brush)) \
    X(GdipCreateTexture, (void *image, int wrap, void **brush)) \
    X(GdipCreateLineBrushFromRectI, (const RECTI *r, uint32_t c1, uint32_t c2, int mode, int wrap, void **brush)) \
    X(GdipDeleteBrush, (void *brush)) \
    X(GdipCreatePen1, (uint32_t argb, float width, int unit, void **pen)) \
    X(GdipDeletePen, (void *pen)) \
    X(GdipFillRectangleI, (void *g, void *brush, int x, int y, int w, int h)) \
    X(GdipDrawRectangleI, (void *g, void *pen, int x, int y, int w, int h)) \
    X(GdipDrawLinesI, (void *g, void *pen, const void *points, int count)) \
    X(GdipCreatePath, (int fill, void **path)) \
    X(GdipAddPathRectangleI, (void *path, int x, int y, int w, int h)) \
    X(GdipAddPathArcI, (void *path, int x, int y, int w, int h, float start, float sweep)) \
    X(GdipClosePathFigure, (void *path)) \
    X(GdipFillPath, (void *g, void *brush, void *path)) \
    X(GdipDrawPath, (void *g, void *pen, void *path)) \
    X(GdipDeletePath, (void *path)) \
    X(GdipCreateImageAttributes, (void **attr)) \
    X(GdipSetImageAttributesColorMatrix, (void *attr, int type, BOOL on, const COLORMATRIX *m, const void *grey, int flags)) \
    X(GdipSetImageAttributesColorKeys, (void *attr, int type, BOOL on, uint32_t low, uint32_t high)) \
    X(GdipDisposeImageAttributes, (void *attr)) \
    X(GdipDrawImageRectRectI, (void *g, void *image, int x, int y, int w, int h, int sx, int sy, int sw, int sh, \
                               int unit, void *attr, void *abort, void *data)) \
    X(GdipCreateFontFromLogfontW, (void *hdc, const LOGFONT *font, void **gpFont)) \
    X(GdipDeleteFont, (void *font)) \
    X(GdipGetFamily, (void *font, void **family)) \
    X(GdipGetFontStyle, (void *font, int *style)) \
    X(GdipGetFontSize, (void *font, float *size)) \
    X(GdipGetEmHeight, (void *family, int style, uint16_t *v)) \
    X(GdipGetCellAscent, (void *family, int style, uint16_t *v)) \
    X(GdipDeleteFontFamily, (void *family)) \
    X(GdipCreateStringFormat, (int flags, int language, void **format)) \
    X(GdipSetStringFormatAlign, (void *format, int align)) \
    X(GdipSetStringFormatLineAlign, (void *format, int align)) \
    X(GdipSetStringFormatTrimming, (void *format, int trimming)) \
    X(GdipDeleteStringFormat, (void *format)) \
    X(GdipMeasureString, (void *g, const WCHAR *s, int n, void *font, const RECTF *layout, void *format, RECTF *box, \
                          int *fitted, int *lines)) \
    X(GdipDrawString, (void *g, const WCHAR *s, int n, void *font, const RECTF *layout, void *format, void *brush))
#define DECLARE(name, args) static int (*name) args;
GDIPLUS(DECLARE)
#define ARGB32 0x26200A /* PixelFormat32bppARGB */
#define UNIT_PIXEL 2

static void *scratch;     /* a 1x1 bitmap that text is measured on */
static size_t image_slot; /* where a libgdiplus graphics over a bitmap keeps that bitmap (0: not found) */
static int loaded;

static void load(void)
{
    void *lib = dlopen("libgdiplus.so.0", RTLD_NOW), *g = NULL;
    if (!lib) return;
#define LOOKUP(name, args) if (!(*(void **)&name = dlsym(lib, #name))) return;
    GDIPLUS(LOOKUP)
    uintptr_t token;
    struct { uint32_t version; void *callback; BOOL noThread, noCodecs; } input = { 1, NULL, 0, 0 };
    if (GdiplusStartup(&token, &input, NULL) || GdipCreateBitmapFromScan0(1, 1, 0, ARGB32, NULL, &scratch)) return;
    GdipGetImageGraphicsContext(scratch, &g);
    for (size_t i = 1; g && i < 32 && !image_slot; i++)
        if (((void **)g)[i] == scratch) image_slot = i * sizeof(void *);
    if (g) GdipDeleteGraphics(g);
    loaded = 1;
}

static int gdiplus(void)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    pthread_once(&once, load);
    return loaded;
}

/* COLORREF 0x00BBGGRR <-> ARGB 0xAARRGGBB */
static uint32_t argb(uint32_t ref) { return 0xFF000000u | (ref & 0xFF) << 16 | (ref & 0xFF00) | (ref >> 16 & 0xFF); }
static uint32_t colorref(uint32_t c) { return (c & 0xFF) << 16 | (c & 0xFF00) | (c >> 16 & 0xFF); }

struct gdi {
    int type, stock, memory, style;
    uint32_t text, bk;
    int32_t width, height, bits; /* a bitmap's size, a pen's width */
    LOGFONT font;
    HANDLE selected[4]; /* font, pen, brush, bitmap of a DC */
    void *gp;           /* the libgdiplus bitmap, font, pen or brush */
};
enum { SEL_FONT, SEL_PEN, SEL_BRUSH, SEL_BITMAP };
#define PS_NULL 5

static pthread_mutex_t gdi_lock = PTHREAD_MUTEX_INITIALIZER;
static HANDLE stock[20], stock_bitmap;

static void close_object(void *obj)
{
    struct gdi *g = obj;
    if (g->gp && (g->type == H_BITMAP || g->type == H_ICON)) GdipDisposeImage(g->gp);
    else if (g->gp && g->type == H_FONT) GdipDeleteFont(g->gp);
    else if (g->gp && g->type == H_PEN) GdipDeletePen(g->gp);
    else if (g->gp && g->type == H_BRUSH) GdipDeleteBrush(g->gp);
    free(g);
}

static HANDLE new_object(int type, struct gdi init)
{
    struct gdi *g = malloc(sizeof *g);
    *g = init;
    g->type = type;
    return dev_handle_new(type, g, close_object);
}

static HANDLE new_image(int type, int width, int height, uint32_t color)
{
    struct gdi b = { .width = width, .height = height, .bits = 16 };
    void *g = NULL;
    if (gdiplus() && width > 0 && height > 0 && !GdipCreateBitmapFromScan0(width, height, 0, ARGB32, NULL, &b.gp) &&
        !GdipGetImageGraphicsContext(b.gp, &g)) {
        GdipGraphicsClear(g, color);
        GdipDeleteGraphics(g);
    }
    return new_object(type, b);
}

/* Images of missing art (resource.c): a bitmap of the colour fill, an icon with nothing on it. */
HANDLE dev_gdi_image(int type, int width, int height, uint32_t fill)
{
    return new_image(type, width, height, type == H_ICON ? 0 : argb(fill));
}

static HANDLE new_pen(int style, int width, uint32_t color)
{
    struct gdi p = { .style = style, .width = width };
    if (style != PS_NULL && gdiplus()) GdipCreatePen1(argb(color), width > 0 ? (float)width : 1.0f, 0, &p.gp);
    return new_object(H_PEN, p);
}

static HANDLE new_brush(uint32_t color, int null)
{
    struct gdi b = { 0 };
    if (!null && gdiplus()) GdipCreateSolidFill(argb(color), &b.gp);
    return new_object(H_BRUSH, b);
}

static void make_stock(void)
{
    static const uint32_t brushes[] = { 0xFFFFFF, 0xC0C0C0, 0x808080, 0x404040, 0x000000, 0 };
    for (int i = 0; i <= 5; i++) stock[i] = new_brush(brushes[i], i == 5);
    stock[6] = new_pen(0, 1, 0xFFFFFF);
    stock[7] = new_pen(0, 1, 0);
    stock[8] = new_pen(PS_NULL, 0, 0);
    stock[13] = new_object(H_FONT, (struct gdi){ .font = { .height = -12, .weight = 400 } });
    stock[17] = stock[13];
    stock_bitmap = new_image(H_BITMAP, 1, 1, 0xFF000000);
    ((struct gdi *)dev_handle_get(stock_bitmap, H_BITMAP))->stock = 1;
    for (int i = 0; i < 20; i++)
        if (stock[i]) ((struct gdi *)dev_handle_get(stock[i], dev_handle_type(stock[i])))->stock = 1;
}

HANDLE GetStockObject(int index)
{
    pthread_mutex_lock(&gdi_lock);
    if (!stock[0]) make_stock();
    pthread_mutex_unlock(&gdi_lock);
    return index >= 0 && index < 20 ? stock[index] : 0;
}

static struct gdi dc_init(int memory)
{
    GetStockObject(0);
    return (struct gdi){ .memory = memory, .text = 0, .bk = 0xFFFFFF,
                         .selected = { stock[13], stock[7], stock[0], memory ? stock_bitmap : 0 } };
}

/* A DC that did not come from here (Graphics.GetHdc) keeps its state in a small table of its own. */
static struct { HANDLE hdc; struct gdi state; } foreign[16];
static int next_foreign;

static struct gdi *dc_of(HANDLE hdc)
{
    if (dev_handle_type(hdc) == H_DC) return dev_handle_get(hdc, H_DC);
    pthread_mutex_lock(&gdi_lock);
    int i = 0;
    while (i < 16 && foreign[i].hdc != hdc) i++;
    if (i == 16) {
        i = next_foreign++ % 16;
        foreign[i].hdc = hdc;
        pthread_mutex_unlock(&gdi_lock);
        foreign[i].state = dc_init(0);
        return &foreign[i].state;
    }
    pthread_mutex_unlock(&gdi_lock);
    return &foreign[i].state;
}

/* The object a DC has selected of a kind, or the stock one. */
static struct gdi *selected(struct gdi *dc, int slot, int type, int fallback)
{
    struct gdi *g = dev_handle_type(dc->selected[slot]) == type ? dev_handle_get(dc->selected[slot], type) : NULL;
    return g ? g : dev_handle_get(GetStockObject(fallback), type);
}

/* The libgdiplus bitmap of a bitmap handle: the stand-in's own, or a foreign one (Bitmap.GetHbitmap), as it is. */
static void *bitmap_image(HANDLE h)
{
    int type = dev_handle_type(h);
    struct gdi *b = type == H_BITMAP || type == H_ICON ? dev_handle_get(h, type) : NULL;
    return b ? b->gp : (void *)h;
}

/* The bitmap behind a DC or bitmap: a memory DC's selected bitmap, the bitmap a foreign DC draws on. */
static void *image_of(HANDLE h)
{
    int type = dev_handle_type(h);
    if (type == H_DC) {
        struct gdi *dc = dev_handle_get(h, H_DC);
        return dc->memory ? bitmap_image(dc->selected[SEL_BITMAP]) : NULL;
    }
    if (type == H_FREE) return h && image_slot ? *(void **)(h + image_slot) : NULL;
    return bitmap_image(h);
}

/* A libgdiplus graphics that draws on the DC's surface (deleted after use), or NULL when it has none. */
static void *graphics_of(HANDLE hdc)
{
    void *g = NULL, *image;
    if (!gdiplus() || !hdc) return NULL;
    if (dev_handle_type(hdc) != H_DC) GdipCreateFromHDC(hdc, &g);
    else if ((image = image_of(hdc))) GdipGetImageGraphicsContext(image, &g);
    return g;
}

HANDLE GetDC(HANDLE hwnd) { return new_object(H_DC, dc_init(0)); }
HANDLE GetWindowDC(HANDLE hwnd) { return new_object(H_DC, dc_init(0)); }
HANDLE CreateCompatibleDC(HANDLE hdc) { return new_object(H_DC, dc_init(1)); }
BOOL ReleaseDC(HANDLE hwnd, HANDLE hdc) { return dev_handle_get(hdc, H_DC) && dev_handle_close(hdc); }
BOOL DeleteDC(HANDLE hdc) { return dev_handle_get(hdc, H_DC) && dev_handle_close(hdc); }

HANDLE CreateCompatibleBitmap(HANDLE hdc, int width, int height)
{
    return new_image(H_BITMAP, width, height, 0xFF000000);
}

HANDLE CreateFontIndirect(const LOGFONT *font) { return new_object(H_FONT, (struct gdi){ .font = *font }); }
HANDLE CreatePen(int style, int width, uint32_t color) { return new_pen(style, width, color); }
HANDLE CreateSolidBrush(uint32_t color) { return new_brush(color, 0); }

HANDLE CreatePatternBrush(HANDLE bitmap)
{
    struct gdi b = { 0 };
    void *image = gdiplus() && bitmap ? bitmap_image(bitmap) : NULL;
    if (image) GdipCreateTexture(image, 0, &b.gp); /* WrapModeTile */
    return new_object(H_BRUSH, b);
}

HANDLE SelectObject(HANDLE hdc, HANDLE obj)
{
    /* An object that is no handle of the stand-in is a libgdiplus bitmap (Bitmap.GetHbitmap). */
    static const int slots[] = { [H_FREE] = SEL_BITMAP + 1, [H_FONT] = SEL_FONT + 1, [H_PEN] = SEL_PEN + 1,
                                 [H_BRUSH] = SEL_BRUSH + 1, [H_BITMAP] = SEL_BITMAP + 1 };
    int type = dev_handle_type(obj);
    int slot = type < (int)(sizeof slots / sizeof *slots) ? slots[type] - 1 : -1;
    struct gdi *dc = dc_of(hdc);
    if (slot < 0 || !dc || !obj) return 0;
    HANDLE old = dc->selected[slot];
    dc->selected[slot] = obj;
    return old;
}

uintptr_t DeleteObject(HANDLE obj)
{
    int type = dev_handle_type(obj);
    if (type != H_FONT && type != H_PEN && type != H_BRUSH && type != H_BITMAP) return 0;
    struct gdi *g = dev_handle_get(obj, type);
    return g->stock || dev_handle_close(obj);
}

typedef struct { int32_t type, width, height, widthBytes; uint16_t planes, bitsPixel; void *bits; } BITMAP;

int GetObject(HANDLE obj, int size, void *out)
{
    int type = dev_handle_type(obj);
    struct gdi *g = type == H_FREE ? NULL : dev_handle_get(obj, type), image = { .bits = 32 };
    uint32_t w, h;
    if (type == H_FREE && obj && gdiplus() && !GdipGetImageWidth((void *)obj, &w) && !GdipGetImageHeight((void *)obj, &h)) {
        image.width = (int32_t)w, image.height = (int32_t)h; /* a libgdiplus bitmap */
        g = &image, type = H_BITMAP;
    }
    if (!g) return 0;
    if (type == H_BITMAP) {
        BITMAP bm = { 0, g->width, g->height, (g->width * g->bits + 15) / 16 * 2, 1, (uint16_t)g->bits, NULL };
        if (!out) return sizeof bm;
        if (size > (int)sizeof bm) size = sizeof bm;
        memcpy(out, &bm, (size_t)size);
        return size;
    }
    if (type == H_FONT) {
        if (!out) return sizeof(LOGFONT);
        if (size > (int)sizeof(LOGFONT)) size = sizeof(LOGFONT);
        memcpy(out, &g->font, (size_t)size);
        return size;
    }
    return 0;
}

uint32_t SetTextColor(HANDLE hdc, uint32_t color)
{
    struct gdi *dc = dc_of(hdc);
    uint32_t old = dc->text;
    dc->text = color;
    return old;
}

uint32_t SetBkColor(HANDLE hdc, uint32_t color)
{
    struct gdi *dc = dc_of(hdc);
    uint32_t old = dc->bk;
    dc->bk = color;
    return old;
}

/* Pixels: read from the bitmap the DC draws on; a screen DC has none here. */
uint32_t GetPixel(HANDLE hdc, int x, int y)
{
    void *image = gdiplus() ? image_of(hdc) : NULL;
    uint32_t c;
    if (!image || GdipBitmapGetPixel(image, x, y, &c)) return 0xFFFFFFFFu; /* CLR_INVALID */
    return colorref(c);
}

int GetDeviceCaps(HANDLE hdc, int index)
{
    switch (index) {
    case 4: return SCREEN_WIDTH * 254 / (DPI * 10);  /* HORZSIZE, mm */
    case 6: return SCREEN_HEIGHT * 254 / (DPI * 10); /* VERTSIZE */
    case 8: return SCREEN_WIDTH;                     /* HORZRES */
    case 10: return SCREEN_HEIGHT;                   /* VERTRES */
    case 12: return 16;                              /* BITSPIXEL */
    case 14: return 1;                               /* PLANES */
    case 24: return -1;                              /* NUMCOLORS */
    case 88: case 90: return DPI;                    /* LOGPIXELSX, LOGPIXELSY */
    default: return 0;
    }
}

/* ---- text: the selected font as a libgdiplus font, laid out by libgdiplus ---- */

static void *font_of(struct gdi *dc)
{
    struct gdi *f = selected(dc, SEL_FONT, H_FONT, 13);
    if (!f->gp && gdiplus()) {
        LOGFONT lf = f->font; /* libgdiplus takes the height as the character height; a cell height is about 6/5 of it */
        lf.height = lf.height < 0 ? -lf.height : lf.height > 0 ? lf.height * 5 / 6 : 12;
        GdipCreateFontFromLogfontW(scratch, &lf, &f->gp);
    }
    return f->gp;
}

#define DT_CENTER 0x1
#define DT_RIGHT 0x2
#define DT_VCENTER 0x4
#define DT_BOTTOM 0x8
#define DT_WORDBREAK 0x10
#define DT_SINGLELINE 0x20
#define DT_NOCLIP 0x100
#define DT_CALCRECT 0x400
#define DT_PATH_ELLIPSIS 0x4000
#define DT_END_ELLIPSIS 0x8000
#define DT_WORD_ELLIPSIS 0x40000

/* A libgdiplus string format doing what DrawText's format asks (gdiplus() is loaded). */
static void *text_format(DWORD format)
{
    void *f = NULL;
    int wrap = (format & (DT_WORDBREAK | DT_SINGLELINE)) == DT_WORDBREAK;
    /* MeasureTrailingSpaces, NoWrap, NoClip */
    GdipCreateStringFormat(0x800 | (wrap ? 0 : 0x1000) | (format & DT_NOCLIP ? 0x4000 : 0), 0, &f);
    GdipSetStringFormatAlign(f, format & DT_CENTER ? 1 : format & DT_RIGHT ? 2 : 0);
    GdipSetStringFormatLineAlign(f, format & DT_VCENTER ? 1 : format & DT_BOTTOM ? 2 : 0);
    GdipSetStringFormatTrimming(f, format & DT_END_ELLIPSIS ? 3 : format & DT_WORD_ELLIPSIS ? 4 :
                                   format & DT_PATH_ELLIPSIS ? 5 : 0);
    return f;
}

/* The box the text takes laid out in layout (a width or height of 0: unbounded); an empty text takes one line. */
static RECTF measure(HANDLE hdc, const WCHAR *s, int n, RECTF layout, DWORD format)
{
    RECTF box = { 0, 0, 0, 0 };
    void *g = NULL, *f;
    if (!gdiplus() || GdipGetImageGraphicsContext(scratch, &g)) return box;
    f = text_format(format);
    GdipMeasureString(g, n ? s : u" ", n ? n : 1, font_of(dc_of(hdc)), &layout, f, &box, NULL, NULL);
    if (!n) box.width = 0;
    GdipDeleteStringFormat(f);
    GdipDeleteGraphics(g);
    return box;
}

typedef struct { int32_t cx, cy; } SIZE;

BOOL GetTextExtentExPoint(HANDLE hdc, const WCHAR *text, int count, int maxExtent, int *fit, int *dx, SIZE *size)
{
    RECTF box = measure(hdc, text, count, (RECTF){ 0, 0, 0, 0 }, DT_SINGLELINE);
    int fitted = 0;
    for (int i = 1; (fit || dx) && i <= count; i++) {
        int w = (int)ceilf(measure(hdc, text, i, (RECTF){ 0, 0, 0, 0 }, DT_SINGLELINE).width);
        if (w <= maxExtent) fitted = i;
        if (dx) dx[i - 1] = w;
    }
    if (fit) *fit = fitted;
    size->cx = (int32_t)ceilf(box.width);
    size->cy = (int32_t)ceilf(box.height);
    return 1;
}

/* Lays the text out in the rectangle as the format asks; draws it in the text colour over the background colour
 * (the DC's background mode is opaque), or with DT_CALCRECT sets the rectangle's size. Returns the height. */
int DrawText(HANDLE hdc, const WCHAR *text, int count, RECT *rect, DWORD format)
{
    struct gdi *dc = dc_of(hdc);
    int n = count < 0 ? (int)dev_wlen(text) : count, wrap = (format & (DT_WORDBREAK | DT_SINGLELINE)) == DT_WORDBREAK;
    RECTF area = { rect->left, rect->top, rect->right - rect->left, rect->bottom - rect->top };
    if (format & DT_CALCRECT) {
        RECTF box = measure(hdc, text, n, (RECTF){ area.x, area.y, wrap ? area.width : 0, 0 }, format);
        rect->right = rect->left + (int)ceilf(box.width);
        rect->bottom = rect->top + (int)ceilf(box.height);
        return rect->bottom - rect->top;
    }
    RECTF box = measure(hdc, text, n, area, format);
    void *g = graphics_of(hdc), *f, *brush = NULL;
    if (g) {
        f = text_format(format);
        GdipCreateSolidFill(argb(dc->bk), &brush);
        GdipFillRectangleI(g, brush, (int)box.x, (int)box.y, (int)ceilf(box.width), (int)ceilf(box.height));
        GdipDeleteBrush(brush);
        GdipCreateSolidFill(argb(dc->text), &brush);
        GdipDrawString(g, text, n, font_of(dc), &area, f, brush);
        GdipDeleteBrush(brush);
        GdipDeleteStringFormat(f);
        GdipDeleteGraphics(g);
    }
    return (int)ceilf(box.height);
}

typedef struct {
    int32_t height, ascent, descent, internalLeading, externalLeading, aveCharWidth, maxCharWidth, weight, overhang,
        aspectX, aspectY;
    WCHAR firstChar, lastChar, defaultChar, breakChar;
} TEXTMETRIC_HEAD; /* the byte fields that follow are left as the caller set them */

/* The line height and widths as text is measured; the ascent from the font's design. */
BOOL GetTextMetrics(HANDLE hdc, TEXTMETRIC_HEAD *tm)
{
    struct gdi *dc = dc_of(hdc);
    void *font = font_of(dc), *family = NULL;
    int style = 0;
    float em = 0;
    uint16_t emHeight = 1, ascent = 0;
    if (!font || GdipGetFamily(font, &family)) return 0;
    GdipGetFontStyle(font, &style);
    GdipGetFontSize(font, &em);
    GdipGetEmHeight(family, style, &emHeight);
    GdipGetCellAscent(family, style, &ascent);
    GdipDeleteFontFamily(family);
    RECTF x = measure(hdc, u"x", 1, (RECTF){ 0, 0, 0, 0 }, DT_SINGLELINE);
    RECTF w = measure(hdc, u"W", 1, (RECTF){ 0, 0, 0, 0 }, DT_SINGLELINE);
    int h = (int)ceilf(x.height), a = (int)lroundf(em * ascent / emHeight), e = (int)lroundf(em);
    int weight = selected(dc, SEL_FONT, H_FONT, 13)->font.weight;
    *tm = (TEXTMETRIC_HEAD){ h, a, h - a, h > e ? h - e : 0, 0, (int)ceilf(x.width), (int)ceilf(w.width),
                             weight ? weight : 400, 0, DPI, DPI, 0x20, 0xFFFC, 0x1F, 0x20 };
    return 1;
}

/* ---- drawing ---- */

/* Draws part of a source (a DC's surface or a bitmap) onto the DC; without a matrix or key, copies it. */
static BOOL blit(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, int sw, int sh,
                 const COLORMATRIX *m, const uint32_t *key)
{
    void *image = gdiplus() ? image_of(s) : NULL, *g = image ? graphics_of(d) : NULL, *attr = NULL;
    if (!g) return image != NULL;
    GdipCreateImageAttributes(&attr);
    if (m) GdipSetImageAttributesColorMatrix(attr, 0, 1, m, NULL, 0);
    if (key) GdipSetImageAttributesColorKeys(attr, 0, 1, *key, *key);
    if (!m && !key) GdipSetCompositingMode(g, 1); /* CompositingModeSourceCopy */
    int status = GdipDrawImageRectRectI(g, image, x, y, w, h, sx, sy, sw, sh, UNIT_PIXEL, attr, NULL, NULL);
    GdipDisposeImageAttributes(attr);
    GdipDeleteGraphics(g);
    return status == 0;
}

BOOL BitBlt(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, DWORD rop)
{
    return blit(d, x, y, w, h, s, sx, sy, w, h, NULL, NULL);
}

/* The source may be a DC or a bitmap; pixels of the transparent colour are left out. */
BOOL TransparentImage(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, int sw, int sh, uint32_t c)
{
    uint32_t key = argb(c);
    return blit(d, x, y, w, h, s, sx, sy, sw, sh, NULL, &key);
}

/* BLENDFUNCTION { op, flags, SourceConstantAlpha, AlphaFormat }: the source's alpha (AC_SRC_ALPHA) or opaque,
 * times the constant alpha. */
BOOL AlphaBlend(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, int sw, int sh, uint32_t blend)
{
    float alpha = (float)(blend >> 16 & 0xFF) / 255.0f;
    COLORMATRIX m = { { { 1 }, { 0, 1 }, { 0, 0, 1 }, { 0 }, { 0 } } };
    if (blend >> 24 & 1) m.m[3][3] = alpha;
    else m.m[4][3] = alpha;
    return blit(d, x, y, w, h, s, sx, sy, sw, sh, &m, NULL);
}

BOOL DrawIconEx(HANDLE hdc, int x, int y, HANDLE icon, int w, int h, DWORD step, HANDLE brush, DWORD flags)
{
    struct gdi *i = dev_handle_get(icon, H_ICON);
    if (!i) return 0;
    void *g = graphics_of(hdc);
    if (g && i->gp) GdipDrawImageRectRectI(g, i->gp, x, y, w ? w : i->width, h ? h : i->height, 0, 0, i->width,
                                           i->height, UNIT_PIXEL, NULL, NULL, NULL);
    if (g) GdipDeleteGraphics(g);
    return 1;
}

/* Fills a shape with the DC's brush and outlines it with its pen; corners rounded by ellipses cw x ch. As in
 * GDI, the right and bottom edges are outside: the outline runs on the last pixels inside. */
static BOOL shape(HANDLE hdc, int l, int t, int r, int b, int cw, int ch)
{
    void *g = graphics_of(hdc), *path = NULL;
    if (!g) return 1;
    struct gdi *dc = dc_of(hdc), *pen = selected(dc, SEL_PEN, H_PEN, 7), *brush = selected(dc, SEL_BRUSH, H_BRUSH, 0);
    r--, b--;
    cw = cw < r - l ? cw : r - l, ch = ch < b - t ? ch : b - t;
    GdipCreatePath(0, &path);
    if (cw > 1 && ch > 1) {
        GdipAddPathArcI(path, l, t, cw, ch, 180, 90);
        GdipAddPathArcI(path, r - cw, t, cw, ch, 270, 90);
        GdipAddPathArcI(path, r - cw, b - ch, cw, ch, 0, 90);
        GdipAddPathArcI(path, l, b - ch, cw, ch, 90, 90);
        GdipClosePathFigure(path);
    } else {
        GdipAddPathRectangleI(path, l, t, r - l, b - t);
    }
    if (brush->gp) GdipFillPath(g, brush->gp, path);
    if (pen->gp) GdipDrawPath(g, pen->gp, path);
    GdipDeletePath(path);
    GdipDeleteGraphics(g);
    return 1;
}

BOOL Rectangle(HANDLE hdc, int left, int top, int right, int bottom)
{
    return shape(hdc, left, top, right, bottom, 0, 0);
}

BOOL RoundRect(HANDLE hdc, int left, int top, int right, int bottom, int width, int height)
{
    return shape(hdc, left, top, right, bottom, width, height);
}

BOOL Polyline(HANDLE hdc, const void *points, int count)
{
    void *g = graphics_of(hdc), *pen = selected(dc_of(hdc), SEL_PEN, H_PEN, 7)->gp;
    if (g && pen && count > 1) GdipDrawLinesI(g, pen, points, count);
    if (g) GdipDeleteGraphics(g);
    return 1;
}

typedef struct { int32_t x, y; uint16_t red, green, blue, alpha; } TRIVERTEX;
typedef struct { uint32_t upperLeft, lowerRight; } GRADIENT_RECT;

/* Rectangles shaded from one corner's colour to the other's, across (mode 0) or down (mode 1). */
BOOL GradientFill(HANDLE hdc, const TRIVERTEX *v, DWORD nv, const GRADIENT_RECT *mesh, DWORD nm, DWORD mode)
{
    void *g = mode < 2 ? graphics_of(hdc) : NULL, *brush = NULL;
    for (DWORD i = 0; g && i < nm; i++) {
        if (mesh[i].upperLeft >= nv || mesh[i].lowerRight >= nv) continue;
        const TRIVERTEX *a = &v[mesh[i].upperLeft], *b = &v[mesh[i].lowerRight];
        RECTI r = { a->x, a->y, b->x - a->x, b->y - a->y };
        if (r.width <= 0 || r.height <= 0) continue;
        uint32_t c1 = 0xFF000000u | (a->red >> 8) << 16 | (a->green >> 8) << 8 | a->blue >> 8;
        uint32_t c2 = 0xFF000000u | (b->red >> 8) << 16 | (b->green >> 8) << 8 | b->blue >> 8;
        if (GdipCreateLineBrushFromRectI(&r, c1, c2, (int)mode, 3, &brush)) continue; /* WrapModeTileFlipXY */
        GdipFillRectangleI(g, brush, r.x, r.y, r.width, r.height);
        GdipDeleteBrush(brush);
    }
    if (g) GdipDeleteGraphics(g);
    return mode < 2;
}

#define DFCS_INACTIVE 0x100
#define DFCS_CHECKED 0x400

/* The frame control the project draws: a check box (DFC_BUTTON, DFCS_BUTTONCHECK), a framed white square with a
 * tick when checked, grey when inactive. */
BOOL DrawFrameControl(HANDLE hdc, RECT *rc, DWORD type, DWORD state)
{
    void *g = graphics_of(hdc), *pen = NULL, *brush = NULL;
    if (!g) return 1;
    int l = rc->left, t = rc->top, w = rc->right - l, h = rc->bottom - t;
    uint32_t ink = state & DFCS_INACTIVE ? 0xFF808080 : 0xFF000000;
    GdipCreateSolidFill(state & DFCS_INACTIVE ? 0xFFC0C0C0 : 0xFFFFFFFF, &brush);
    GdipFillRectangleI(g, brush, l, t, w, h);
    GdipCreatePen1(ink, 1, 0, &pen);
    GdipDrawRectangleI(g, pen, l, t, w - 1, h - 1);
    GdipDeletePen(pen);
    if (state & DFCS_CHECKED) {
        int32_t tick[] = { l + w / 4, t + h / 2, l + w * 2 / 5, t + h * 7 / 10, l + w * 3 / 4, t + h * 3 / 10 };
        GdipCreatePen1(ink, w >= 16 ? (float)w / 8 : 2.0f, 0, &pen);
        GdipDrawLinesI(g, pen, tick, 3);
        GdipDeletePen(pen);
    }
    GdipDeleteBrush(brush);
    GdipDeleteGraphics(g);
    return 1;
}
