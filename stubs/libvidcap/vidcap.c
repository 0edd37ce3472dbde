/*
 * Stand-in for libvidcap (webcam capture), NOT the real library: a plain stand-in camera.
 * It exports the vidcap_* functions that LibVidCapReader (SharpVision.Capture) calls, with the
 * structures laid out as LibVidCapImports.cs marshals them, and offers one source. That source
 * draws its own frames (a square moving over a colour gradient) at the size, format (RGB32 as
 * Windows lays it out in memory: B G R X; YUY2; I420, full-range BT.601) and frame rate bound
 * to it, and hands each one to the capture callback from its own thread.
 */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/time.h>
#include <time.h>

#define VIDCAP_NAME_LENGTH 256

enum { FOURCC_I420 = 100, FOURCC_YUY2 = 101, FOURCC_RGB32 = 102 };

struct vidcap_sapi_info { char identifier[VIDCAP_NAME_LENGTH]; char description[VIDCAP_NAME_LENGTH]; };
struct vidcap_src_info { char identifier[VIDCAP_NAME_LENGTH]; char description[VIDCAP_NAME_LENGTH]; };
struct vidcap_fmt_info { int width, height, fourcc, fps_numerator, fps_denominator; };
struct vidcap_capture_info
{
	const char *video_data;
	int video_data_size;
	int error_status;
	int capture_time_sec;
	int capture_time_usec;
};
typedef int (*vidcap_src_capture_callback)(void *src, void *user_data, struct vidcap_capture_info *cap_info);

static const char SOURCE_ID[] = "standin-camera-0";
static const char SOURCE_NAME[] = "Drararen stand-in camera (moving square)";
static const struct vidcap_fmt_info DEFAULT_FORMAT = { 320, 240, FOURCC_RGB32, 30, 1 };

struct source
{
	struct vidcap_fmt_info fmt;
	vidcap_src_capture_callback callback;
	void *user_data;
	pthread_t thread;
	int capturing;
	volatile int stop;
	unsigned char *frame;
	int frame_size;
};

void *vidcap_initialize(void) { return calloc(1, 1); }
void vidcap_destroy(void *state) { free(state); }

/* info: the driver to acquire, NULL (as the caller passes) for the default one; this camera has one driver */
void *vidcap_sapi_acquire(void *state, const struct vidcap_sapi_info *info) { return state ? calloc(1, 1) : NULL; }
int vidcap_sapi_release(void *sapi) { free(sapi); return 0; }

/* Returns the number of sources */
int vidcap_src_list_update(void *sapi) { return 1; }

int vidcap_src_list_get(void *sapi, int list_len, struct vidcap_src_info *list)
{
	if (list_len < 1)
		return -1;
	memset(list, 0, sizeof(*list));
	strcpy(list->identifier, SOURCE_ID);
	strcpy(list->description, SOURCE_NAME);
	return 0;
}

void *vidcap_src_acquire(void *sapi, struct vidcap_src_info *info)
{
	struct source *src;
	if (strcmp(info->identifier, SOURCE_ID) != 0 || !(src = calloc(1, sizeof(*src))))
		return NULL;
	src->fmt = DEFAULT_FORMAT;
	return src;
}

static int frame_size(const struct vidcap_fmt_info *f)
{
	switch (f->fourcc)
	{
	case FOURCC_RGB32: return f->width * f->height * 4;
	case FOURCC_YUY2: return f->width % 2 ? 0 : f->width * f->height * 2;
	case FOURCC_I420: return f->width % 2 || f->height % 2 ? 0 : f->width * f->height * 3 / 2;
	default: return 0;
	}
}

/* NULL binds the default format. Returns 0, or -1 for a format this camera can't give */
int vidcap_format_bind(void *source, const struct vidcap_fmt_info *fmt)
{
	struct source *src = source;
	if (!fmt)
		fmt = &DEFAULT_FORMAT;
	if (src->capturing || fmt->width <= 0 || fmt->height <= 0 || fmt->width > 4096 || fmt->height > 4096
		|| fmt->fps_numerator <= 0 || fmt->fps_denominator <= 0 || !frame_size(fmt))
		return -1;
	src->fmt = *fmt;
	return 0;
}

int vidcap_format_info_get(void *source, struct vidcap_fmt_info *fmt)
{
	*fmt = ((struct source *)source)->fmt;
	return 0;
}

static unsigned char clip(double v) { return v < 0 ? 0 : v > 255 ? 255 : (unsigned char)(v + 0.5); }

/* Frame n: red grows left to right, green top to bottom, a yellow square moves to the right */
static void pixel(const struct source *src, int n, int x, int y, double *r, double *g, double *b)
{
	int w = src->fmt.width, h = src->fmt.height, side = h / 4 + 1;
	int sx = n * (w / 16 + 1) % (w > side ? w - side : 1), sy = (h - side) / 2;
	if (x >= sx && x < sx + side && y >= sy && y < sy + side)
	{
		*r = 255; *g = 230; *b = 40;
		return;
	}
	*r = 255.0 * x / w;
	*g = 255.0 * y / h;
	*b = 96;
}

static double luma(double r, double g, double b) { return 0.299 * r + 0.587 * g + 0.114 * b; }
static double chroma_u(double r, double g, double b) { return 128 - 0.168736 * r - 0.331264 * g + 0.5 * b; }
static double chroma_v(double r, double g, double b) { return 128 + 0.5 * r - 0.418688 * g - 0.081312 * b; }

static void draw(struct source *src, int n)
{
	int w = src->fmt.width, h = src->fmt.height, x, y;
	unsigned char *p = src->frame;
	double r, g, b, r2, g2, b2;
	for (y = 0; y < h; y++)
		for (x = 0; x < w; x++)
		{
			pixel(src, n, x, y, &r, &g, &b);
			switch (src->fmt.fourcc)
			{
			case FOURCC_RGB32:
				p[0] = clip(b); p[1] = clip(g); p[2] = clip(r); p[3] = 255;
				p += 4;
				break;
			case FOURCC_YUY2: /* Y0 U Y1 V for each pair of pixels, chroma from their mean */
				if (x % 2)
					break;
				pixel(src, n, x + 1, y, &r2, &g2, &b2);
				p[0] = clip(luma(r, g, b));
				p[1] = clip(chroma_u((r + r2) / 2, (g + g2) / 2, (b + b2) / 2));
				p[2] = clip(luma(r2, g2, b2));
				p[3] = clip(chroma_v((r + r2) / 2, (g + g2) / 2, (b + b2) / 2));
				p += 4;
				break;
			case FOURCC_I420: /* Y plane, then U and V planes at half size, chroma from the top-left pixel */
				p[y * w + x] = clip(luma(r, g, b));
				if (x % 2 == 0 && y % 2 == 0)
				{
					p[w * h + y / 2 * (w / 2) + x / 2] = clip(chroma_u(r, g, b));
					p[w * h + w / 2 * (h / 2) + y / 2 * (w / 2) + x / 2] = clip(chroma_v(r, g, b));
				}
				break;
			}
		}
}

static void *capture_thread(void *source)
{
	struct source *src = source;
	struct vidcap_capture_info info;
	struct timeval now;
	long period_ns = 1000000000L / src->fmt.fps_numerator * src->fmt.fps_denominator;
	struct timespec period = { period_ns / 1000000000L, period_ns % 1000000000L };
	int n;
	for (n = 0; !src->stop; n++)
	{
		draw(src, n);
		gettimeofday(&now, NULL);
		info.video_data = (const char *)src->frame;
		info.video_data_size = src->frame_size;
		info.error_status = 0;
		info.capture_time_sec = (int)now.tv_sec;
		info.capture_time_usec = (int)now.tv_usec;
		src->callback(src, src->user_data, &info);
		nanosleep(&period, NULL);
	}
	return NULL;
}

int vidcap_src_capture_start(void *source, vidcap_src_capture_callback callback, void *user_data)
{
	struct source *src = source;
	if (src->capturing || !callback)
		return -1;
	src->frame_size = frame_size(&src->fmt);
	if (!(src->frame = malloc(src->frame_size)))
		return -1;
	src->callback = callback;
	src->user_data = user_data;
	src->stop = 0;
	if (pthread_create(&src->thread, NULL, capture_thread, src) != 0)
	{
		free(src->frame);
		return -1;
	}
	src->capturing = 1;
	return 0;
}

int vidcap_src_capture_stop(void *source)
{
	struct source *src = source;
	if (!src->capturing)
		return -1;
	src->stop = 1;
	pthread_join(src->thread, NULL);
	free(src->frame);
	src->capturing = 0;
	return 0;
}

int vidcap_src_release(void *source)
{
	struct source *src = source;
	if (src->capturing)
		vidcap_src_capture_stop(src);
	free(src);
	return 0;
}
