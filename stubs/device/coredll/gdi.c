/* Stand-in for the device (coredll): GDI. Drawing succeeds and draws nothing; what a caller reads back (text
 * extents and metrics of the selected font, pixels, object sizes, device capabilities) is computed. */
#include "device.h"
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

struct gdi {
    int stock, memory;
    uint32_t color, text, bk, fill;
    int32_t width, height, bits;
    LOGFONT font;
    HANDLE selected[4]; /* font, pen, brush, bitmap of a DC */
};
enum { SEL_FONT, SEL_PEN, SEL_BRUSH, SEL_BITMAP };

static pthread_mutex_t gdi_lock = PTHREAD_MUTEX_INITIALIZER;
static HANDLE stock[20], stock_bitmap;

static HANDLE new_object(int type, struct gdi init)
{
    struct gdi *g = malloc(sizeof *g);
    *g = init;
    return dev_handle_new(type, g, free);
}

HANDLE dev_gdi_image(int type, int width, int height, uint32_t fill)
{
    return new_object(type, (struct gdi){ .width = width, .height = height, .bits = 16, .fill = fill });
}

static void make_stock(void)
{
    static const uint32_t brushes[] = { 0xFFFFFF, 0xC0C0C0, 0x808080, 0x404040, 0x000000, 0 };
    for (int i = 0; i <= 5; i++) stock[i] = new_object(H_BRUSH, (struct gdi){ .stock = 1, .color = brushes[i] });
    stock[6] = new_object(H_PEN, (struct gdi){ .stock = 1, .color = 0xFFFFFF });
    stock[7] = new_object(H_PEN, (struct gdi){ .stock = 1, .color = 0 });
    stock[8] = new_object(H_PEN, (struct gdi){ .stock = 1 });
    stock[13] = new_object(H_FONT, (struct gdi){ .stock = 1, .font = { .height = -12, .weight = 400 } });
    stock[17] = stock[13];
    stock_bitmap = new_object(H_BITMAP, (struct gdi){ .stock = 1, .width = 1, .height = 1, .bits = 1 });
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

HANDLE GetDC(HANDLE hwnd) { return new_object(H_DC, dc_init(0)); }
HANDLE GetWindowDC(HANDLE hwnd) { return new_object(H_DC, dc_init(0)); }
HANDLE CreateCompatibleDC(HANDLE hdc) { return new_object(H_DC, dc_init(1)); }
BOOL ReleaseDC(HANDLE hwnd, HANDLE hdc) { return dev_handle_get(hdc, H_DC) && dev_handle_close(hdc); }
BOOL DeleteDC(HANDLE hdc) { return dev_handle_get(hdc, H_DC) && dev_handle_close(hdc); }

HANDLE CreateCompatibleBitmap(HANDLE hdc, int width, int height)
{
    return new_object(H_BITMAP, (struct gdi){ .width = width, .height = height, .bits = 16 });
}

HANDLE CreateFontIndirect(const LOGFONT *font) { return new_object(H_FONT, (struct gdi){ .font = *font }); }
HANDLE CreatePen(int style, int width, uint32_t color) { return new_object(H_PEN, (struct gdi){ .color = color }); }
HANDLE CreateSolidBrush(uint32_t color) { return new_object(H_BRUSH, (struct gdi){ .color = color }); }
HANDLE CreatePatternBrush(HANDLE bitmap) { return new_object(H_BRUSH, (struct gdi){ 0 }); }

HANDLE SelectObject(HANDLE hdc, HANDLE obj)
{
    static const int slots[] = { [H_FONT] = SEL_FONT + 1, [H_PEN] = SEL_PEN + 1, [H_BRUSH] = SEL_BRUSH + 1,
                                 [H_BITMAP] = SEL_BITMAP + 1 };
    int type = dev_handle_type(obj);
    int slot = type < (int)(sizeof slots / sizeof *slots) ? slots[type] - 1 : -1;
    struct gdi *dc = dc_of(hdc);
    if (slot < 0 || !dc) return 0;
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
    struct gdi *g = type == H_FREE ? NULL : dev_handle_get(obj, type);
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

/* Pixels: nothing is drawn, so a bitmap keeps the colour it was made with. */
uint32_t GetPixel(HANDLE hdc, int x, int y)
{
    struct gdi *dc = dc_of(hdc);
    struct gdi *bm = dc->memory ? dev_handle_get(dc->selected[SEL_BITMAP], H_BITMAP) : NULL;
    int w = bm ? bm->width : SCREEN_WIDTH, h = bm ? bm->height : SCREEN_HEIGHT;
    if (x < 0 || y < 0 || x >= w || y >= h) return 0xFFFFFFFFu; /* CLR_INVALID */
    return bm ? bm->fill : 0xFFFFFF;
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

/* ---- text: widths from the selected font's size, by kind of character ---- */

static const LOGFONT *dc_font(struct gdi *dc)
{
    struct gdi *f = dev_handle_get(dc->selected[SEL_FONT], H_FONT);
    return f ? &f->font : &((struct gdi *)dev_handle_get(GetStockObject(13), H_FONT))->font;
}

static int em_of(const LOGFONT *f)
{
    if (f->height < 0) return -f->height;
    if (f->height > 0) return f->height * 5 / 6;
    return 12;
}

static int line_height(const LOGFONT *f)
{
    return f->height > 0 ? f->height : (em_of(f) * 6 + 4) / 5;
}

static int is_one_of(WCHAR c, const char *set)
{
    return c && c < 128 && strchr(set, c);
}

static int char_width(const LOGFONT *f, WCHAR c)
{
    int em = em_of(f), pct;
    if (is_one_of(c, " il.,:;'|!jI")) pct = 28;
    else if (is_one_of(c, "frtJ()[]-")) pct = 36;
    else if (is_one_of(c, "mwMW@")) pct = 85;
    else if (c >= 'A' && c <= 'Z') pct = 66;
    else if (c >= '0' && c <= '9') pct = 56;
    else if (c >= 0x2E80) pct = 100;
    else pct = 52;
    if (f->weight >= 700) pct += pct / 10;
    return (em * pct + 50) / 100;
}

static int text_width(const LOGFONT *f, const WCHAR *s, int n)
{
    int w = 0;
    for (int i = 0; i < n; i++) w += char_width(f, s[i]);
    return w;
}

typedef struct { int32_t cx, cy; } SIZE;

BOOL GetTextExtentExPoint(HANDLE hdc, const WCHAR *text, int count, int maxExtent, int *fit, int *dx, SIZE *size)
{
    const LOGFONT *f = dc_font(dc_of(hdc));
    int w = 0, fitted = 0;
    for (int i = 0; i < count; i++) {
        w += char_width(f, text[i]);
        if (w <= maxExtent) fitted = i + 1;
        if (dx) dx[i] = w;
    }
    if (fit) *fit = fitted;
    size->cx = w;
    size->cy = line_height(f);
    return 1;
}

typedef struct { int32_t left, top, right, bottom; } RECT;
#define DT_WORDBREAK 0x10
#define DT_SINGLELINE 0x20
#define DT_CALCRECT 0x400

/* Lays the text out in lines (at newlines, and at spaces to fit the width with DT_WORDBREAK); returns the height. */
int DrawText(HANDLE hdc, const WCHAR *text, int count, RECT *rect, DWORD format)
{
    const LOGFONT *f = dc_font(dc_of(hdc));
    int n = count < 0 ? (int)dev_wlen(text) : count, limit = rect->right - rect->left;
    int lines = 0, widest = 0, start = 0;
    while (start < n || lines == 0) {
        int end = start, w = 0, brk = -1;
        while (end < n) {
            if (!(format & DT_SINGLELINE) && (text[end] == '\n' || text[end] == '\r')) break;
            int cw = char_width(f, text[end]);
            if ((format & DT_WORDBREAK) && w + cw > limit && end > start) {
                if (brk > start) end = brk;
                break;
            }
            if (text[end] == ' ') brk = end;
            w += cw;
            end++;
        }
        int lw = text_width(f, text + start, end - start);
        if (lw > widest) widest = lw;
        lines++;
        start = end;
        if (start < n && text[start] == '\r') start++;
        if (start < n && (text[start] == '\n' || text[start] == ' ')) start++;
        if (start >= n) break;
    }
    int height = lines * line_height(f);
    if (format & DT_CALCRECT) {
        rect->right = rect->left + widest;
        rect->bottom = rect->top + height;
    }
    return height;
}

typedef struct {
    int32_t height, ascent, descent, internalLeading, externalLeading, aveCharWidth, maxCharWidth, weight, overhang,
        aspectX, aspectY;
    WCHAR firstChar, lastChar, defaultChar, breakChar;
} TEXTMETRIC_HEAD; /* the byte fields that follow are left as the caller set them */

BOOL GetTextMetrics(HANDLE hdc, TEXTMETRIC_HEAD *tm)
{
    const LOGFONT *f = dc_font(dc_of(hdc));
    int h = line_height(f), em = em_of(f);
    *tm = (TEXTMETRIC_HEAD){ h, (h * 4 + 2) / 5, h - (h * 4 + 2) / 5, h - em, 0, char_width(f, 'x'), char_width(f, 'W'),
                             f->weight ? f->weight : 400, 0, DPI, DPI, 0x20, 0xFFFC, 0x1F, 0x20 };
    return 1;
}

/* Drawing: done, nothing to show. */
BOOL BitBlt(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, DWORD rop) { return 1; }
BOOL TransparentImage(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, int sw, int sh, uint32_t c) { return 1; }
BOOL AlphaBlend(HANDLE d, int x, int y, int w, int h, HANDLE s, int sx, int sy, int sw, int sh, uint32_t blend) { return 1; }
BOOL Polyline(HANDLE hdc, const void *points, int count) { return 1; }
BOOL Rectangle(HANDLE hdc, int left, int top, int right, int bottom) { return 1; }
BOOL RoundRect(HANDLE hdc, int left, int top, int right, int bottom, int width, int height) { return 1; }
BOOL GradientFill(HANDLE hdc, const void *vertices, DWORD nv, const void *mesh, DWORD nm, DWORD mode) { return 1; }
BOOL DrawIconEx(HANDLE hdc, int x, int y, HANDLE icon, int w, int h, DWORD step, HANDLE brush, DWORD flags) { return 1; }
BOOL DrawFrameControl(HANDLE hdc, RECT *rect, DWORD type, DWORD state) { return 1; }
