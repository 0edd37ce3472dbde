/*
 * libffmpeg52: a stand-in for the Windows DLLs of FFmpeg 0.5 (avformat-52, avcodec-52, avutil-50,
 * swscale-0) that SharpVision.Capture's FFmpegReader imports (FFmpegImports.cs), mapped to this
 * library by SharpVision.dll.config under Mono. It exports only the functions FFmpegImports imports,
 * with the structs laid out where FFmpegImports reads them, and does the real work (demuxing,
 * decoding, conversion to BGR24) through the system's current libavformat, libavcodec and libswscale.
 * Codec ids, pixel formats and media types are handed out with today's values (those FFmpegReader
 * names, CODEC_TYPE_VIDEO = 0, PIX_FMT_BGR24 = 3 and SWS_POINT = 16, did not change).
 */
#include <dlfcn.h>
#include <stddef.h>
#include <stdlib.h>
#include <string.h>
/* These names are both exports of this library (with FFmpeg 0.5's arguments) and functions of
   today's libraries, reached through dlsym(RTLD_NEXT); ffmpeg52.map versions this library's own
   so that today's libraries keep calling theirs. */
#define av_read_frame lav_read_frame
#define avcodec_close lav_avcodec_close
#define sws_scale lav_sws_scale
#define sws_freeContext lav_sws_freeContext
#include <libavformat/avformat.h>
#include <libavcodec/avcodec.h>
#include <libavutil/imgutils.h>
#include <libswscale/swscale.h>
#undef av_read_frame
#undef avcodec_close
#undef sws_scale
#undef sws_freeContext

#define MAX_STREAMS 20

/* AVCodecContext: the fields FFmpegReader reads at their 0.5 (32-bit) offsets */
typedef struct
{
	AVCodecContext *av;		/* 0: the real decoder context, once opened */
	AVStream *st;
	int drained;			/* the decoder has given its last picture */
	char pad1[20];
	int width, height;		/* 40, 44 */
	int pad2;
	int pix_fmt;			/* 52 */
	char pad3[76];
	char codec[sizeof(void *)];	/* 132: the AVCodec (unaligned) */
	char pad4[80];
	int codec_type, codec_id;	/* 220, 224 */
} CodecContext52;

/* AVStream: the codec context at 8 */
typedef struct
{
	int index, id;
	CodecContext52 *codec;
} Stream52;

/* AVFormatContext: nb_streams at 20, streams from 24 */
typedef struct
{
	AVFormatContext *av;
	char pad[12];
	unsigned int nb_streams;
	Stream52 *streams[MAX_STREAMS];
} FormatContext52;

/* AVFrame/AVPicture: data[0] at 0, linesize[] at 16; with 64-bit pointers data[1..3] do not fit
   before linesize, so all the planes are kept in data[] further on (sws_scale reads them there) */
typedef struct
{
	uint8_t *data0;
	AVFrame *av;			/* the decoder's picture */
	int linesize[4];		/* 16 */
	uint8_t *data[4];
} Frame52;

/* AVPacket, as FFmpegImports.Packet declares it */
typedef struct Packet52
{
	int64_t pts, dts;
	uint8_t *data;
	int size, stream_index;
	unsigned int flags;
	int duration;
	void (*destruct)(struct Packet52 *);
	void *priv;			/* the real AVPacket */
	int64_t pos, convergence_duration;
} Packet52;

_Static_assert(offsetof(CodecContext52, width) == 40 && offsetof(CodecContext52, height) == 44
	&& offsetof(CodecContext52, pix_fmt) == 52 && offsetof(CodecContext52, codec) == 132
	&& offsetof(CodecContext52, codec_type) == 220 && offsetof(CodecContext52, codec_id) == 224
	&& offsetof(Stream52, codec) == 8 && offsetof(FormatContext52, nb_streams) == 20
	&& offsetof(FormatContext52, streams) == 24 && offsetof(Frame52, linesize) == 16,
	"FFmpegImports offsets");

static __typeof__(lav_read_frame) *real_read_frame;
static __typeof__(avcodec_find_decoder) *real_find_decoder;
static __typeof__(sws_getContext) *real_sws_getContext;
static __typeof__(lav_sws_scale) *real_sws_scale;
static __typeof__(lav_sws_freeContext) *real_sws_freeContext;

__attribute__((constructor)) static void find_real_functions(void)
{
	real_read_frame = dlsym(RTLD_NEXT, "av_read_frame");
	real_find_decoder = dlsym(RTLD_NEXT, "avcodec_find_decoder");
	real_sws_getContext = dlsym(RTLD_NEXT, "sws_getContext");
	real_sws_scale = dlsym(RTLD_NEXT, "sws_scale");
	real_sws_freeContext = dlsym(RTLD_NEXT, "sws_freeContext");
}

/* Gives a Stream52 to each stream found so far and copies its parameters into its codec context */
static void sync_streams(FormatContext52 *f)
{
	for (; f->nb_streams < f->av->nb_streams && f->nb_streams < MAX_STREAMS; f->nb_streams++)
	{
		Stream52 *s = calloc(1, sizeof(Stream52));
		s->index = f->nb_streams;
		s->id = f->av->streams[s->index]->id;
		s->codec = calloc(1, sizeof(CodecContext52));
		s->codec->st = f->av->streams[s->index];
		f->streams[s->index] = s;
	}
	for (unsigned int i = 0; i < f->nb_streams; i++)
	{
		CodecContext52 *c = f->streams[i]->codec;
		AVCodecParameters *par = c->st->codecpar;
		c->width = par->width;
		c->height = par->height;
		c->pix_fmt = par->codec_type == AVMEDIA_TYPE_VIDEO ? par->format : -1;
		c->codec_type = par->codec_type;
		c->codec_id = par->codec_id;
	}
}

void av_register_all(void)
{
	/* today's libraries register their formats and codecs themselves */
}

int av_open_input_file(FormatContext52 **pf, const char *filename, void *fmt, int buf_size, void *ap)
{
	AVFormatContext *ic = NULL;
	int ret = avformat_open_input(&ic, filename, NULL, NULL);
	if (ret < 0)
		return ret;
	FormatContext52 *f = calloc(1, sizeof(FormatContext52));
	f->av = ic;
	sync_streams(f);
	*pf = f;
	return 0;
}

int av_find_stream_info(FormatContext52 *f)
{
	int ret = avformat_find_stream_info(f->av, NULL);
	sync_streams(f);
	return ret;
}

void av_close_input_file(FormatContext52 *f)
{
	for (unsigned int i = 0; i < f->nb_streams; i++)
	{
		avcodec_free_context(&f->streams[i]->codec->av);
		free(f->streams[i]->codec);
		free(f->streams[i]);
	}
	avformat_close_input(&f->av);
	free(f);
}

static void destruct_packet(Packet52 *p)
{
	AVPacket *pkt = p->priv;
	av_packet_free(&pkt);
	p->priv = NULL;
}

/* Reads the next packet. At the end of the file, each opened decoder that still holds pictures
   (B-frames, delay) gets empty packets, on which avcodec_decode_video gives them, as 0.5 did when
   fed empty packets, until it has none left. */
int av_read_frame(FormatContext52 *f, Packet52 *p)
{
	AVPacket *pkt = av_packet_alloc();
	int ret = real_read_frame(f->av, pkt);
	memset(p, 0, sizeof(Packet52));
	if (ret < 0)
	{
		av_packet_free(&pkt);
		for (unsigned int i = 0; i < f->nb_streams; i++)
			if (f->streams[i]->codec->av && !f->streams[i]->codec->drained)
			{
				p->stream_index = i;
				p->pts = p->dts = AV_NOPTS_VALUE;
				return 0;
			}
		return ret;
	}
	p->pts = pkt->pts;
	p->dts = pkt->dts;
	p->data = pkt->data;
	p->size = pkt->size;
	p->stream_index = pkt->stream_index;
	p->flags = pkt->flags;
	p->duration = (int)pkt->duration;
	p->pos = pkt->pos;
	p->destruct = destruct_packet;
	p->priv = pkt;
	return 0;
}

const AVCodec *avcodec_find_decoder(enum AVCodecID id)
{
	return real_find_decoder(id);
}

int avcodec_open(CodecContext52 *c, const AVCodec *codec)
{
	c->av = avcodec_alloc_context3(codec);
	int ret = avcodec_parameters_to_context(c->av, c->st->codecpar);
	if (ret >= 0)
		ret = avcodec_open2(c->av, codec, NULL);
	if (ret < 0)
		avcodec_free_context(&c->av);
	else
		memcpy(c->codec, &codec, sizeof(codec));
	return ret;
}

int avcodec_close(CodecContext52 *c)
{
	avcodec_free_context(&c->av);
	return 0;
}

Frame52 *avcodec_alloc_frame(void)
{
	Frame52 *f = calloc(1, sizeof(Frame52));
	f->av = av_frame_alloc();
	return f;
}

/* FFmpegReader frees only its frames with it */
void av_free(void *ptr)
{
	Frame52 *f = ptr;
	av_frame_free(&f->av);
	free(f);
}

int avpicture_get_size(int pix_fmt, int width, int height)
{
	return av_image_get_buffer_size(pix_fmt, width, height, 1);
}

int avpicture_fill(Frame52 *picture, uint8_t *ptr, int pix_fmt, int width, int height)
{
	int ret = av_image_fill_arrays(picture->data, picture->linesize, ptr, pix_fmt, width, height, 1);
	picture->data0 = picture->data[0];
	return ret;
}

/* Decodes one packet (an empty one asks for the pictures the decoder still holds); *got_picture
   tells whether a picture came out. Returns the bytes used, or a negative error. */
int avcodec_decode_video(CodecContext52 *c, Frame52 *picture, int *got_picture, uint8_t *buf, int buf_size)
{
	AVPacket *pkt = NULL;
	*got_picture = 0;
	if (buf_size > 0)
	{
		pkt = av_packet_alloc();
		pkt->data = buf;
		pkt->size = buf_size;
	}
	int ret = avcodec_send_packet(c->av, pkt);
	av_packet_free(&pkt);
	if (ret < 0 && ret != AVERROR(EAGAIN) && ret != AVERROR_EOF)
		return ret;
	ret = avcodec_receive_frame(c->av, picture->av);
	if (ret < 0)
	{
		if (buf_size == 0)
			c->drained = 1;
		return ret == AVERROR(EAGAIN) || ret == AVERROR_EOF ? buf_size : ret;
	}
	memcpy(picture->data, picture->av->data, sizeof(picture->data));
	memcpy(picture->linesize, picture->av->linesize, sizeof(picture->linesize));
	picture->data0 = picture->data[0];
	c->pix_fmt = picture->av->format;
	*got_picture = 1;
	return buf_size;
}

struct SwsContext *sws_getContext(int srcW, int srcH, enum AVPixelFormat srcFormat,
	int dstW, int dstH, enum AVPixelFormat dstFormat, int flags,
	SwsFilter *srcFilter, SwsFilter *dstFilter, const double *param)
{
	return real_sws_getContext(srcW, srcH, srcFormat, dstW, dstH, dstFormat, flags, srcFilter, dstFilter, param);
}

/* src and dst are the data fields of two Frame52, whose planes are taken from their data[] */
int sws_scale(struct SwsContext *c, Frame52 *src, const int srcStride[], int srcSliceY, int srcSliceH,
	Frame52 *dst, const int dstStride[])
{
	return real_sws_scale(c, (const uint8_t *const *)src->data, srcStride, srcSliceY, srcSliceH, dst->data, dstStride);
}

void sws_freeContext(struct SwsContext *c)
{
	real_sws_freeContext(c);
}
