/* Stand-in for prolat.dll: the coordinate system calls the add-in makes, over PROJ (libproj) */

#include <math.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <proj.h>

#define MAX_HANDLES 64
#define MAX_PARAMS 4096

/* Error numbers of this library; PROJ's own error numbers are 1024 and up. */
#define ERR_BAD_HANDLE 1
#define ERR_NO_HANDLE 2
#define ERR_TOO_LONG 3
#define ERR_NOT_DEFINED 4
#define ERR_BUFFER 5
#define ERR_PRJ 6
#define ERR_SPCS 7
#define ERR_TRANSFORM 8

struct slot {
	int used;
	char params[MAX_PARAMS];	/* " +proj=tmerc +datum=WGS84 ..." */
	PJ *crs;			/* set by ProLatDefineCustom */
	PJ *op;				/* cached transformation to op_dst */
	int op_dst;
};

static struct slot g_slots[MAX_HANDLES];
static int g_errno;

/* Datum names in the spelling PROJ wants (it compares them case-sensitively). */
static const char *g_datums[] = {
	"WGS84", "GGRS87", "NAD83", "NAD27", "potsdam", "carthage",
	"hermannskogel", "ire65", "nzgd49", "OSGB36", NULL
};

static void __attribute__((constructor)) quiet_proj(void)
{
	proj_log_level(NULL, PJ_LOG_NONE);
}

static int set_error(int err)
{
	g_errno = err;
	return err;
}

/* Sets the error number and returns 0, the failed handle. */
static int fail(int err)
{
	g_errno = err;
	return 0;
}

/* PROJ's last error number, or our own when PROJ has none. */
static int proj_error(int fallback)
{
	int err = proj_context_errno(NULL);
	return err != 0 ? err : fallback;
}

static struct slot *get_slot(int handle)
{
	if (handle < 1 || handle > MAX_HANDLES || !g_slots[handle - 1].used)
		return NULL;
	return &g_slots[handle - 1];
}

/* Drops the transformations that lead from or to the handle. */
static void drop_ops(int handle)
{
	int i;

	for (i = 0; i < MAX_HANDLES; i++) {
		struct slot *s = &g_slots[i];
		if (s->op != NULL && (i + 1 == handle || s->op_dst == handle)) {
			proj_destroy(s->op);
			s->op = NULL;
			s->op_dst = 0;
		}
	}
}

static const char *datum_name(const char *name)
{
	int i;

	for (i = 0; g_datums[i] != NULL; i++)
		if (strcasecmp(name, g_datums[i]) == 0)
			return g_datums[i];
	return name;
}

/* Appends "key=value" or "+a=b +c=d" to the definition, in PROJ's words. */
static int add_params(struct slot *s, const char *text)
{
	char *copy = strdup(text);
	char *tok;
	char piece[512];
	int err = 0;

	for (tok = strtok(copy, " \t\r\n"); tok != NULL; tok = strtok(NULL, " \t\r\n")) {
		while (*tok == '+')
			tok++;
		if (*tok == '\0' || strcmp(tok, "type=crs") == 0)
			continue;	/* ProLatDefineCustom adds +type=crs */

		if (strncmp(tok, "unit=", 5) == 0)
			snprintf(piece, sizeof(piece), " +units=%s", tok + 5);
		else if (strcmp(tok, "proj=latlong") == 0)
			snprintf(piece, sizeof(piece), " +proj=longlat");
		else if (strncmp(tok, "datum=", 6) == 0)
			snprintf(piece, sizeof(piece), " +datum=%s", datum_name(tok + 6));
		else
			snprintf(piece, sizeof(piece), " +%s", tok);

		if (strlen(s->params) + strlen(piece) >= MAX_PARAMS) {
			err = ERR_TOO_LONG;
			break;
		}
		strcat(s->params, piece);
	}
	free(copy);
	return err;
}

void ProLatClose(int handle)
{
	struct slot *s = get_slot(handle);

	if (s == NULL)
		return;
	drop_ops(handle);
	proj_destroy(s->crs);
	memset(s, 0, sizeof(*s));
}

int ProLatCustomAdd(int handle, const char *param)
{
	struct slot *s;
	int is_new = (handle == 0);
	int err;

	set_error(0);
	if (is_new) {
		for (handle = 1; handle <= MAX_HANDLES && g_slots[handle - 1].used; handle++)
			;
		if (handle > MAX_HANDLES)
			return fail(ERR_NO_HANDLE);
		s = &g_slots[handle - 1];
		memset(s, 0, sizeof(*s));
		s->used = 1;
	} else if ((s = get_slot(handle)) == NULL) {
		return fail(ERR_BAD_HANDLE);
	}

	err = add_params(s, param != NULL ? param : "");
	if (err != 0) {
		if (is_new)
			s->used = 0;
		return fail(err);
	}
	return handle;
}

int ProLatDefineCustom(int handle)
{
	struct slot *s = get_slot(handle);
	char def[MAX_PARAMS + 16];

	set_error(0);
	if (s == NULL)
		return fail(ERR_BAD_HANDLE);

	drop_ops(handle);
	proj_destroy(s->crs);
	snprintf(def, sizeof(def), "%s +type=crs", s->params);
	s->crs = proj_create(NULL, def);
	if (s->crs == NULL)
		return fail(proj_error(ERR_NOT_DEFINED));
	if (!proj_is_crs(s->crs)) {
		proj_destroy(s->crs);
		s->crs = NULL;
		return fail(ERR_NOT_DEFINED);
	}
	return handle;
}

/* Builds the definition; on failure frees the handle, keeping the error number, and returns 0. */
static int define_or_close(int handle)
{
	if (ProLatDefineCustom(handle) != handle) {
		ProLatClose(handle);
		return 0;
	}
	return handle;
}

int ProLatDefineLatLong(const char *datum)
{
	char param[256];
	int handle = ProLatCustomAdd(0, "proj=longlat");

	if (handle == 0)
		return 0;
	if (datum != NULL && *datum != '\0') {
		snprintf(param, sizeof(param), "datum=%s", datum);
		ProLatCustomAdd(handle, param);
	}
	return define_or_close(handle);
}

/* State Plane zone by FIPS code, from PROJ's init files nad27 and nad83. */
int ProLatDefineSPCS(const char *datum, int zone, const char *units)
{
	char param[256];
	const char *file;
	int handle;

	set_error(0);
	if (datum != NULL && strstr(datum, "27") != NULL)
		file = "nad27";
	else if (datum != NULL && strstr(datum, "83") != NULL)
		file = "nad83";
	else
		return fail(ERR_SPCS);

	snprintf(param, sizeof(param), "init=%s:%d", file, zone);
	handle = ProLatCustomAdd(0, param);
	if (handle == 0)
		return 0;
	if (units != NULL && *units != '\0') {
		snprintf(param, sizeof(param), "units=%s", units);
		ProLatCustomAdd(handle, param);
	}
	return define_or_close(handle);
}

int ProLatTransform(int src, int dst, double *x, double *y, double *z, int count)
{
	struct slot *s = get_slot(src);
	struct slot *d = get_slot(dst);
	int i;

	set_error(0);
	if (s == NULL || d == NULL)
		return set_error(ERR_BAD_HANDLE);
	if (s->crs == NULL || d->crs == NULL)
		return set_error(ERR_NOT_DEFINED);

	if (s->op == NULL || s->op_dst != dst) {
		PJ *op;

		proj_destroy(s->op);
		s->op = NULL;
		op = proj_create_crs_to_crs_from_pj(NULL, s->crs, d->crs, NULL, NULL);
		if (op == NULL)
			return set_error(proj_error(ERR_TRANSFORM));
		/* longitude, latitude order and degrees */
		s->op = proj_normalize_for_visualization(NULL, op);
		proj_destroy(op);
		if (s->op == NULL)
			return set_error(proj_error(ERR_TRANSFORM));
		s->op_dst = dst;
	}

	for (i = 0; i < count; i++) {
		PJ_COORD c = proj_coord(x[i], y[i], z != NULL ? z[i] : 0.0, 0.0);

		c = proj_trans(s->op, PJ_FWD, c);
		if (c.xyz.x == HUGE_VAL || c.xyz.y == HUGE_VAL) {
			int err = proj_errno(s->op);
			proj_errno_reset(s->op);
			return set_error(err != 0 ? err : ERR_TRANSFORM);
		}
		x[i] = c.xyz.x;
		y[i] = c.xyz.y;
		if (z != NULL)
			z[i] = c.xyz.z;
	}
	return 0;
}

void ProLatStrErr(int err, char *msg, int max)
{
	const char *text;

	if (msg == NULL || max <= 0)
		return;
	switch (err) {
	case 0: text = "No error"; break;
	case ERR_BAD_HANDLE: text = "Invalid coordinate system handle"; break;
	case ERR_NO_HANDLE: text = "Too many coordinate systems open"; break;
	case ERR_TOO_LONG: text = "Coordinate system definition too long"; break;
	case ERR_NOT_DEFINED: text = "Coordinate system could not be defined"; break;
	case ERR_BUFFER: text = "Output buffer too small"; break;
	case ERR_PRJ: text = "Projection file could not be read"; break;
	case ERR_SPCS: text = "State Plane zone not available for this datum"; break;
	case ERR_TRANSFORM: text = "Coordinates could not be transformed"; break;
	default: text = proj_context_errno_string(NULL, err); break;
	}
	snprintf(msg, max, "%s", text != NULL ? text : "Unknown error");
}

int ProLatGetErrNo(void)
{
	return g_errno;
}

/* Adds the folder to PROJ's search paths, before PROJ's own. */
void ProLatSetFilePath(const char *dir)
{
	static char defaults[4096];
	char buf[4096];
	const char *paths[32];
	char *p;
	int n = 0;

	if (dir == NULL || *dir == '\0')
		return;
	if (defaults[0] == '\0')
		snprintf(defaults, sizeof(defaults), "%s", proj_info().searchpath);

	strcpy(buf, defaults);
	paths[n++] = dir;
	for (p = strtok(buf, ":"); p != NULL && n < 32; p = strtok(NULL, ":"))
		paths[n++] = p;
	proj_context_set_search_paths(NULL, n, paths);
}

int ProLatConvertPRJToStr(const char *prj, char *out, int len)
{
	PJ *crs;
	const char *text;
	int err = 0;

	set_error(0);
	crs = prj != NULL ? proj_create(NULL, prj) : NULL;
	if (crs == NULL)
		return set_error(proj_error(ERR_PRJ));

	text = proj_as_proj_string(NULL, crs, PJ_PROJ_4, NULL);
	if (text == NULL)
		err = proj_error(ERR_PRJ);
	else if ((int)strlen(text) >= len)
		err = ERR_BUFFER;
	else
		strcpy(out, text);
	proj_destroy(crs);
	return set_error(err);
}
