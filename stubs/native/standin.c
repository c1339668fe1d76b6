/*
 * Stand-in for the native client library that the provider P/Invokes (the name in its DllImport
 * attributes) and for the database server behind it. Neither can be had here, so every imported
 * entry point is written over a local PostgreSQL server (server.sh) through libpq: PostgreSQL does
 * the work, and this file turns what the C# callers send into libpq calls and the results into
 * the buffers they read. The callers in src/ are its specification.
 */
#define _GNU_SOURCE
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <libpq-fe.h>

#define EXPORT __attribute__((visibility("default")))

/* XGDbType codes as the callers send them */
enum {
    T_EMPTY = 0, T_BOOL = 1, T_CHAR = 2, T_TINYINT = 3, T_SMALLINT = 4, T_INT = 5, T_BIGINT = 6,
    T_REAL = 7, T_DOUBLE = 8, T_NUMERIC = 9, T_DATE = 10, T_TIME = 11, T_DATETIME = 13,
    T_BINARY = 15, T_IY2M = 28, T_ID2S = 31, T_CLOB = 41, T_BLOB = 42, T_GUID = 69,
    T_VARCHAR = 60, T_VARBINARY = 61, T_REFCURSOR = 62, T_CHARN1 = 63, T_SPATIAL = 64, T_ARRAY = 65
};
/* XGDataReader's XG_C_ column codes */
enum {
    C_BOOL = 1, C_CHAR = 2, C_SHORT = 4, C_INTEGER = 5, C_BIGINT = 6, C_FLOAT = 7, C_DOUBLE = 8,
    C_NUMERIC = 9, C_DATE = 10, C_TIME = 11, C_TIME_TZ = 12, C_DATETIME_TZ = 14, C_BINARY = 15,
    C_DATETIME_AS_LONG = 23, C_INTERVAL_D2S = 31, C_CLOB = 41, C_BLOB = 42, C_POINT = 45,
    C_LSEG = 46, C_LINE = 47, C_BOX = 48, C_PATH = 49, C_POLYGON = 50, C_CIRCLE = 51, C_GUID = 69
};
/* XGCommand's TYPE_ codes for ExecuteScalar */
enum {
    S_EMPTY = 0, S_NULL = 1, S_BOOL = 2, S_I2 = 4, S_I4 = 5, S_I8 = 6, S_NUM = 7, S_R4 = 8,
    S_R8 = 9, S_DATE = 10, S_TIME = 11, S_DATETIME = 13, S_GUID = 29, S_CHAR = 30, S_BINARY = 33
};
enum { DIR_INPUT = 1, DIR_OUTPUT = 2, DIR_INOUT = 3, DIR_RETURN = 6 };

typedef struct { char *data; int len, cap, wpos, rpos; } Lob;

typedef struct {
    char name[128];
    int pos, dir, type, elsz;
    int rows;            /* 0 for a single value, else the number of array rows */
    char **vals;         /* copies of the bound values, one a row; NULL for a NULL */
    int *lens;
    char *out;           /* the caller's buffer for an output value */
    int cap;
    int *rlen;
} Bind;

typedef struct {
    int n;
    const char **vals;
    int *lens, *fmts;
    Oid *types;
    char **owned;
} Params;

/* a row id handed out, and the id its row has after UPDATEs by that id moved it */
typedef struct { char was[32], now[32]; } Moved;

typedef struct {
    char ip_str[128];    /* the layout of Csh_ConnAttrs comes first */
    char db_name[128];
    PGconn *pg;
    char host[128], port[16], user[128], pwd[128];
    int autocommit, return_rowid, prep_seq;
    int batch_row;       /* the row of array-bound values the next statement takes */
    int cursor_tx;       /* a transaction begun to keep a procedure's ref cursors open */
    char err[512];
    char last_id[32];
    char rowid_arg[32];  /* the id in ROWID='...' of the text translated last */
    Moved *moved;        /* kept until row ids are handed out again (SET RETURN_ROWID ON) */
    int nmoved;
    Bind *binds;
    int nbinds;
} Conn;

typedef struct {
    int xgtype, size, flags;
    char table[128], column[128];
} ColInfo;

typedef struct {
    Conn *conn;
    PGresult **res;
    int nres, cur, row;
    ColInfo *info;       /* of the current result, filled on first use */
    int rowid_col;       /* a trailing ROWID column added by the stand-in */
} Result;

typedef struct { char **ips; int n; } IpsAttrs;

/* ---------------------------------------------------------------- errors and strings */

static void set_err(Conn *c, const char *msg)
{
    if (!c) return;
    snprintf(c->err, sizeof c->err, "%s", msg ? msg : "");
    size_t n = strlen(c->err);
    while (n > 0 && (c->err[n - 1] == '\n' || c->err[n - 1] == ' ')) c->err[--n] = 0;
}

static char *dupn(const char *s, int n)
{
    char *d = malloc(n + 1);
    memcpy(d, s, n);
    d[n] = 0;
    return d;
}

static const char *skip_ws(const char *s)
{
    while (*s && isspace((unsigned char)*s)) s++;
    return s;
}

/* the text starts with the word w, case-insensitively */
static int starts_word(const char *s, const char *w)
{
    size_t n = strlen(w);
    return strncasecmp(s, w, n) == 0 && !(isalnum((unsigned char)s[n]) || s[n] == '_');
}

/* ---------------------------------------------------------------- connection strings */

static int conn_key(const char *connstr, const char *const *keys, char *out, size_t outsz)
{
    const char *p = connstr;
    while (*p) {
        const char *end = strchr(p, ';');
        if (!end) end = p + strlen(p);
        const char *eq = memchr(p, '=', end - p);
        if (eq) {
            const char *k = skip_ws(p), *ke = eq;
            while (ke > k && isspace((unsigned char)ke[-1])) ke--;
            for (int i = 0; keys[i]; i++) {
                if ((size_t)(ke - k) == strlen(keys[i]) && strncasecmp(k, keys[i], ke - k) == 0) {
                    const char *v = skip_ws(eq + 1), *ve = end;
                    while (ve > v && isspace((unsigned char)ve[-1])) ve--;
                    snprintf(out, outsz, "%.*s", (int)(ve - v), v);
                    return 1;
                }
            }
        }
        p = *end ? end + 1 : end;
    }
    return 0;
}

static const char *const K_IP[] = {"IP", "SERVER", NULL};
static const char *const K_IPS[] = {"IPS", NULL};
static const char *const K_PORT[] = {"PORT", NULL};
static const char *const K_DB[] = {"DB", "DATABASE", NULL};
static const char *const K_USER[] = {"USER", "UID", "USERID", "USER ID", NULL};
static const char *const K_PWD[] = {"PWD", "PASSWORD", NULL};
static const char *const K_AUTO[] = {"AUTOCOMMIT", "AUTO COMMIT", "AUTO_COMMIT", NULL};

static void conninfo_add(char *ci, size_t sz, const char *key, const char *val)
{
    size_t n = strlen(ci);
    n += snprintf(ci + n, sz - n, "%s='", key);
    for (; *val && n + 3 < sz; val++) {
        if (*val == '\'' || *val == '\\') ci[n++] = '\\';
        ci[n++] = *val;
    }
    snprintf(ci + n, sz - n, "' ");
}

static void quiet(void *arg, const char *message)
{
    (void)arg;
    (void)message;
}

/* connects c->pg to c->host and c->db_name; -8 unreachable, -9 refused */
static int pg_connect(Conn *c)
{
    char ci[1024] = "";
    conninfo_add(ci, sizeof ci, "host", c->host);
    conninfo_add(ci, sizeof ci, "port", c->port);
    conninfo_add(ci, sizeof ci, "dbname", c->db_name);
    conninfo_add(ci, sizeof ci, "user", c->user);
    conninfo_add(ci, sizeof ci, "password", c->pwd);
    conninfo_add(ci, sizeof ci, "connect_timeout", "5");
    conninfo_add(ci, sizeof ci, "options", "-c DateStyle=ISO -c IntervalStyle=postgres -c TimeZone=UTC");
    if (PQping(ci) == PQPING_NO_RESPONSE) {
        set_err(c, "the server address or port cannot be reached");
        return -8;
    }
    PGconn *pg = PQconnectdb(ci);
    if (PQstatus(pg) != CONNECTION_OK) {
        set_err(c, PQerrorMessage(pg));
        PQfinish(pg);
        return -9;
    }
    PQsetClientEncoding(pg, "UTF8");
    PQsetNoticeProcessor(pg, quiet, NULL);
    if (c->pg) PQfinish(c->pg);
    c->pg = pg;
    snprintf(c->ip_str, sizeof c->ip_str, "%s", c->host);
    return 0;
}

static int open_conn(const char *connstr, const char *host, Conn **out)
{
    Conn *c = calloc(1, sizeof *c);
    char buf[32] = "";
    *out = NULL;
    snprintf(c->host, sizeof c->host, "%s", host);
    if (!conn_key(connstr, K_PORT, c->port, sizeof c->port)) strcpy(c->port, "5138");
    if (!conn_key(connstr, K_DB, c->db_name, sizeof c->db_name) ||
        !conn_key(connstr, K_USER, c->user, sizeof c->user) || !c->host[0]) {
        free(c);
        return -9;
    }
    conn_key(connstr, K_PWD, c->pwd, sizeof c->pwd);
    c->autocommit = !(conn_key(connstr, K_AUTO, buf, sizeof buf) &&
                      (strcasecmp(buf, "off") == 0 || strcasecmp(buf, "false") == 0 || strcmp(buf, "0") == 0));
    int rc = pg_connect(c);
    if (rc < 0) {
        free(c);
        return rc;
    }
    *out = c;
    return 0;
}

EXPORT int XGC_OpenConn(const char *connstr, void **p_conn)
{
    char host[128] = "";
    conn_key(connstr, K_IP, host, sizeof host);
    return open_conn(connstr, host, (Conn **)p_conn);
}

/* IPS=a,b: the open count picks the address to try first, the others follow in turn */
EXPORT int XGC_OpenConn_Ips(const char *connstr, int ntimes, void **attrs, void **p_conn)
{
    IpsAttrs *a = *attrs;
    if (a && ntimes == -1) {
        for (int i = 0; i < a->n; i++) free(a->ips[i]);
        free(a->ips);
        free(a);
        a = NULL;
    }
    if (!a) {
        char list[1024] = "";
        a = calloc(1, sizeof *a);
        conn_key(connstr, K_IPS, list, sizeof list);
        char *save = NULL;
        for (char *tok = strtok_r(list, ",", &save); tok; tok = strtok_r(NULL, ",", &save)) {
            tok = (char *)skip_ws(tok);
            if (!*tok) continue;
            a->ips = realloc(a->ips, (a->n + 1) * sizeof(char *));
            a->ips[a->n++] = strdup(tok);
        }
        *attrs = a;
    }
    *p_conn = NULL;
    if (a->n == 0) return -9;
    int first = ntimes > 0 ? (ntimes - 1) % a->n : 0, rc = -8;
    for (int i = 0; i < a->n && rc == -8; i++)
        rc = open_conn(connstr, a->ips[(first + i) % a->n], (Conn **)p_conn);
    return rc;
}

EXPORT int Release_IpsAttrs(void **attrs)
{
    IpsAttrs *a = *attrs;
    if (!a) return 0;
    for (int i = 0; i < a->n; i++) free(a->ips[i]);
    free(a->ips);
    free(a);
    *attrs = NULL;
    return 0;
}

static void clear_binds(Conn *c);

EXPORT int XGC_CloseConn(void **p_conn)
{
    Conn *c = *p_conn;
    if (!c) return 0;
    clear_binds(c);
    if (c->pg) PQfinish(c->pg);
    free(c->moved);
    free(c);
    *p_conn = NULL;
    return 0;
}

EXPORT int XGC_GetError(void **p_conn, char *err, int *rlen)
{
    Conn *c = *p_conn;
    int n = c ? (int)strlen(c->err) : 0;
    if (n > 511) n = 511;
    if (c) memcpy(err, c->err, n);
    err[n] = 0;
    *rlen = n;
    return 0;
}

/* ---------------------------------------------------------------- LOBs */

static void lob_put(Lob *l, const char *data, int len)
{
    if (l->wpos + len > l->cap) {
        l->cap = (l->wpos + len) * 2 + 16;
        l->data = realloc(l->data, l->cap);
    }
    memcpy(l->data + l->wpos, data, len);
    l->wpos += len;
    if (l->wpos > l->len) l->len = l->wpos;
}

EXPORT int XGC_Create_Lob(void **lob)
{
    *lob = calloc(1, sizeof(Lob));
    return 0;
}

/* len -1 ends a chunked write */
EXPORT int XGC_Put_Lob_data(void **lob, const char *data, int len)
{
    Lob *l = *lob;
    if (!l) return -1;
    if (len < 0) {
        l->rpos = 0;
        return l->len;
    }
    lob_put(l, data, len);
    return len;
}

EXPORT int XGC_Get_Lob_data(void **lob, char *data, int len)
{
    Lob *l = *lob;
    if (!l) return -1;
    int n = l->len - l->rpos;
    if (n > len) n = len;
    if (n < 0) n = 0;
    memcpy(data, l->data + l->rpos, n);
    l->rpos += n;
    return n;
}

EXPORT int XGC_LobWrite_SetPos(void **lob, int pos)
{
    Lob *l = *lob;
    if (!l || pos < 0 || pos > l->len) return -1;
    l->wpos = pos;
    return 0;
}

EXPORT int XGC_LobRead_SetPos(void **lob, int pos)
{
    Lob *l = *lob;
    if (!l || pos < 0 || pos > l->len) return -1;
    l->rpos = pos;
    return 0;
}

EXPORT int XGC_Distroy_Lob(void **lob)
{
    Lob *l = *lob;
    if (l) {
        free(l->data);
        free(l);
    }
    *lob = NULL;
    return 0;
}

/* ---------------------------------------------------------------- dates and times */

static int64_t days_from_civil(int64_t y, int m, int d)
{
    y -= m <= 2;
    int64_t era = (y >= 0 ? y : y - 399) / 400;
    int64_t yoe = y - era * 400;
    int64_t doy = (153 * (m + (m > 2 ? -3 : 9)) + 2) / 5 + d - 1;
    int64_t doe = yoe * 365 + yoe / 4 - yoe / 100 + doy;
    return era * 146097 + doe - 719468;
}

static void civil_from_days(int64_t z, int *y, int *m, int *d)
{
    z += 719468;
    int64_t era = (z >= 0 ? z : z - 146096) / 146097;
    int64_t doe = z - era * 146097;
    int64_t yoe = (doe - doe / 1460 + doe / 36524 - doe / 146096) / 365;
    int64_t doy = doe - (365 * yoe + yoe / 4 - yoe / 100);
    int64_t mp = (5 * doy + 2) / 153;
    *d = (int)(doy - (153 * mp + 2) / 5 + 1);
    *m = (int)(mp < 10 ? mp + 3 : mp - 9);
    *y = (int)(yoe + era * 400 + (*m <= 2));
}

/* microseconds since 1970-01-01 as timestamp text */
static void usec_to_text(int64_t us, char *out, size_t sz)
{
    int64_t days = us / 86400000000LL, rest = us % 86400000000LL;
    if (rest < 0) {
        rest += 86400000000LL;
        days--;
    }
    int y, m, d;
    civil_from_days(days, &y, &m, &d);
    int64_t s = rest / 1000000;
    snprintf(out, sz, "%04d-%02d-%02d %02d:%02d:%02d.%06d", y, m, d, (int)(s / 3600), (int)(s / 60 % 60),
             (int)(s % 60), (int)(rest % 1000000));
}

/* ISO date or timestamp text; returns 1 for a plain date */
static int parse_datetime(const char *s, int *y, int *mo, int *d, int64_t *ms_of_day)
{
    int hh = 0, mi = 0, n = 0;
    double ss = 0;
    *ms_of_day = 0;
    if (sscanf(s, "%d-%d-%d%n", y, mo, d, &n) < 3) return -1;
    if (strstr(s, " BC")) *y = 1 - *y;
    if (s[n] != ' ' && s[n] != 'T') return 1;
    if (sscanf(s + n + 1, "%d:%d:%lf", &hh, &mi, &ss) < 2) return 1;
    *ms_of_day = (int64_t)hh * 3600000 + (int64_t)mi * 60000 + (int64_t)(ss * 1000 + 0.5);
    return 0;
}

/* interval text (IntervalStyle postgres) as microseconds */
static int64_t parse_interval(const char *s)
{
    double total = 0;
    while (*s) {
        s = skip_ws(s);
        if (!*s) break;
        const char *colon = NULL;
        for (const char *q = s; *q && !isspace((unsigned char)*q); q++)
            if (*q == ':') colon = q;
        if (colon) {
            int neg = *s == '-', hh = 0, mi = 0;
            double ss = 0;
            if (*s == '-' || *s == '+') s++;
            sscanf(s, "%d:%d:%lf", &hh, &mi, &ss);
            double v = hh * 3600.0 + mi * 60.0 + ss;
            total += neg ? -v : v;
            while (*s && !isspace((unsigned char)*s)) s++;
            continue;
        }
        char *end;
        double v = strtod(s, &end);
        if (end == s) break;
        s = skip_ws(end);
        if (strncasecmp(s, "year", 4) == 0) total += v * 365.25 * 86400;
        else if (strncasecmp(s, "mon", 3) == 0) total += v * 30 * 86400;
        else if (strncasecmp(s, "day", 3) == 0) total += v * 86400;
        while (*s && !isspace((unsigned char)*s)) s++;
    }
    return (int64_t)(total * 1000000.0 + (total < 0 ? -0.5 : 0.5));
}

/* ---------------------------------------------------------------- bound values */

static void free_bind(Bind *b)
{
    int n = b->rows ? b->rows : 1;
    for (int r = 0; r < n && b->vals; r++) free(b->vals[r]);
    free(b->vals);
    free(b->lens);
    memset(b, 0, sizeof *b);
}

static void clear_binds(Conn *c)
{
    for (int i = 0; i < c->nbinds; i++) free_bind(&c->binds[i]);
    free(c->binds);
    c->binds = NULL;
    c->nbinds = 0;
}

static Bind *new_bind(Conn *c, int pos, const char *name)
{
    for (int i = 0; i < c->nbinds; i++) {
        Bind *b = &c->binds[i];
        if ((name && strcasecmp(b->name, name) == 0) || (!name && !b->name[0] && b->pos == pos)) {
            free_bind(b);
            b->pos = pos;
            if (name) snprintf(b->name, sizeof b->name, "%s", name);
            return b;
        }
    }
    c->binds = realloc(c->binds, (c->nbinds + 1) * sizeof(Bind));
    Bind *b = &c->binds[c->nbinds++];
    memset(b, 0, sizeof *b);
    b->pos = pos;
    if (name) snprintf(b->name, sizeof b->name, "%s", name);
    return b;
}

/* one bound value as a libpq parameter; returns 0 for NULL */
static int param_value(int type, int elsz, const char *v, int len, char **out, int *olen, int *fmt, Oid *oid)
{
    char buf[64];
    *fmt = 0;
    *oid = 0;
    if (!v || type == T_EMPTY) return 0;
    switch (type) {
    case T_BOOL:
        snprintf(buf, sizeof buf, "%s", v[0] ? "t" : "f");
        *oid = 16;
        break;
    case T_TINYINT:
        snprintf(buf, sizeof buf, "%d", elsz == 1 ? (int)(signed char)v[0] : (int)*(const int16_t *)v);
        *oid = 21;
        break;
    case T_SMALLINT:
        snprintf(buf, sizeof buf, "%d", (int)*(const int16_t *)v);
        *oid = 21;
        break;
    case T_INT:
        if (len == 8) snprintf(buf, sizeof buf, "%lld", (long long)*(const int64_t *)v);
        else snprintf(buf, sizeof buf, "%d", *(const int32_t *)v);
        *oid = 23;
        break;
    case T_BIGINT:
        snprintf(buf, sizeof buf, "%lld", (long long)*(const int64_t *)v);
        *oid = 20;
        break;
    case T_REAL:
        snprintf(buf, sizeof buf, "%.9g", (double)*(const float *)v);
        *oid = 700;
        break;
    case T_DOUBLE:
        snprintf(buf, sizeof buf, "%.17g", *(const double *)v);
        *oid = 701;
        break;
    case T_DATETIME:
        if (len == 8) {
            usec_to_text(*(const int64_t *)v, buf, sizeof buf);
            *oid = 1114;
            break;
        }
        *out = dupn(v, len);
        *olen = (int)strlen(*out);
        return 1;
    case T_CHARN1: {
        unsigned cp = *(const uint16_t *)v;
        int n = 0;
        if (cp < 0x80) buf[n++] = (char)cp;
        else if (cp < 0x800) {
            buf[n++] = (char)(0xC0 | cp >> 6);
            buf[n++] = (char)(0x80 | (cp & 0x3F));
        } else {
            buf[n++] = (char)(0xE0 | cp >> 12);
            buf[n++] = (char)(0x80 | (cp >> 6 & 0x3F));
            buf[n++] = (char)(0x80 | (cp & 0x3F));
        }
        buf[n] = 0;
        break;
    }
    case T_BINARY:
    case T_VARBINARY:
        *out = dupn(v, len);
        *olen = len;
        *fmt = 1;
        *oid = 17;
        return 1;
    case T_BLOB:
    case T_CLOB: {
        Lob *l = *(Lob *const *)v;
        *out = dupn(l && l->data ? l->data : "", l ? l->len : 0);
        *olen = l ? l->len : 0;
        if (type == T_BLOB) {
            *fmt = 1;
            *oid = 17;
        }
        return 1;
    }
    default:             /* text forms: strings, numerics, dates, times, guids, intervals, spatial, arrays */
        *out = dupn(v, len);
        *olen = (int)strlen(*out);
        return 1;
    }
    *out = strdup(buf);
    *olen = (int)strlen(buf);
    return 1;
}

static void params_add(Params *p, Bind *b, int row)
{
    int i = p->n++;
    p->vals = realloc(p->vals, p->n * sizeof(char *));
    p->owned = realloc(p->owned, p->n * sizeof(char *));
    p->lens = realloc(p->lens, p->n * sizeof(int));
    p->fmts = realloc(p->fmts, p->n * sizeof(int));
    p->types = realloc(p->types, p->n * sizeof(Oid));
    char *out = NULL;
    int olen = 0;
    if (b && b->dir != DIR_OUTPUT && b->dir != DIR_RETURN)
        param_value(b->type, b->elsz, b->vals[row], b->lens[row], &out, &olen, &p->fmts[i], &p->types[i]);
    else
        p->fmts[i] = 0, p->types[i] = 0;
    p->vals[i] = p->owned[i] = out;
    p->lens[i] = olen;
}

static void params_free(Params *p)
{
    for (int i = 0; i < p->n; i++) free(p->owned[i]);
    free(p->vals);
    free(p->owned);
    free(p->lens);
    free(p->fmts);
    free(p->types);
    memset(p, 0, sizeof *p);
}

static Bind *find_named(Conn *c, const char *name, int n)
{
    for (int i = 0; i < c->nbinds; i++)
        if (c->binds[i].name[0] && (int)strlen(c->binds[i].name) == n && strncasecmp(c->binds[i].name, name, n) == 0)
            return &c->binds[i];
    return NULL;
}

static Moved *find_moved(Conn *c, const char *id)
{
    for (int i = 0; i < c->nmoved; i++)
        if (strcmp(c->moved[i].was, id) == 0) return &c->moved[i];
    return NULL;
}

/* the row named by rowid_arg now has the id now */
static void row_moved(Conn *c, const char *now)
{
    Moved *m = find_moved(c, c->rowid_arg);
    if (!m) {
        c->moved = realloc(c->moved, (c->nmoved + 1) * sizeof *c->moved);
        m = &c->moved[c->nmoved++];
        snprintf(m->was, sizeof m->was, "%s", c->rowid_arg);
    }
    snprintf(m->now, sizeof m->now, "%s", now);
}

static Bind *find_pos(Conn *c, int pos)
{
    for (int i = 0; i < c->nbinds; i++)
        if (!c->binds[i].name[0] && c->binds[i].pos == pos) return &c->binds[i];
    return NULL;
}

/*
 * Rewrites the caller's SQL for the server: '?' and ':name' placeholders outside quotes become $n
 * (names keep their first number), and the word ROWID becomes the row id (ctid); in ROWID='id' an id
 * whose row an UPDATE has moved names the row where it is now. order[] receives
 * the bind behind each $n. A name with no bind of its own takes the bind by position that its
 * place among the distinct names gives (array binds for ':name' text arrive by position).
 */
static char *translate(Conn *c, const char *sql, int force, Bind ***order, int *norder)
{
    size_t n = strlen(sql), o = 0;
    char *out = malloc(n * 6 + 64);
    const char **names = malloc((n / 2 + 1) * sizeof *names);
    int *slot = malloc((n / 2 + 1) * sizeof *slot);   /* the $n of each distinct name, less one */
    int npos = 0, nnames = 0, nk = 0;
    *order = NULL;
    *norder = 0;
    c->rowid_arg[0] = 0;
    for (size_t i = 0; i < n;) {
        char ch = sql[i];
        size_t len = 1;
        if (ch == '$' && !(i > 0 && (isalnum((unsigned char)sql[i - 1]) || sql[i - 1] == '_'))) {
            while (isalnum((unsigned char)sql[i + len]) || sql[i + len] == '_') len++;
            if (sql[i + len] == '$' && !isdigit((unsigned char)sql[i + 1])) {
                /* a dollar-quoted body is copied as it is */
                len++;
                char tag[64];
                snprintf(tag, sizeof tag, "%.*s", (int)len, sql + i);
                const char *close = strstr(sql + i + len, tag);
                len = close ? (size_t)(close - (sql + i)) + strlen(tag) : n - i;
            }
            memcpy(out + o, sql + i, len);
            o += len;
            i += len;
            continue;
        }
        if (ch == '\'' || ch == '"') {
            while (i + len < n && !(sql[i + len] == ch && sql[i + len + 1] != ch)) len += sql[i + len] == ch ? 2 : 1;
            len = i + len < n ? len + 1 : n - i;
            memcpy(out + o, sql + i, len);
            o += len;
            i += len;
            continue;
        }
        if (ch == '-' && sql[i + 1] == '-') {
            while (i < n && sql[i] != '\n') out[o++] = sql[i++];
            continue;
        }
        Bind *b = NULL;
        if (ch == '?' && (c->nbinds || force)) {
            b = find_pos(c, ++npos);
        } else if (ch == ':' && (c->nbinds || force) && (i == 0 || sql[i - 1] != ':') &&
                   (isalpha((unsigned char)sql[i + 1]) || sql[i + 1] == '_')) {
            while (isalnum((unsigned char)sql[i + len]) || sql[i + len] == '_') len++;
            for (nk = 0; nk < nnames; nk++)
                if (strncasecmp(names[nk], sql + i + 1, len - 1) == 0 &&
                    !(isalnum((unsigned char)names[nk][len - 1]) || names[nk][len - 1] == '_'))
                    break;
            if (nk == nnames) {
                names[nnames] = sql + i + 1;
                slot[nnames++] = -1;
            }
            b = find_named(c, sql + i + 1, (int)len - 1);
            if (!b) b = find_pos(c, nk + 1);
        } else {
            if ((isalpha((unsigned char)ch) || ch == '_') && (i == 0 || !(isalnum((unsigned char)sql[i - 1]) || sql[i - 1] == '_'))) {
                while (isalnum((unsigned char)sql[i + len]) || sql[i + len] == '_' || sql[i + len] == '$') len++;
                if (len == 5 && strncasecmp(sql + i, "ROWID", 5) == 0) {
                    o += sprintf(out + o, "ctid");
                    i += len;
                    const char *v = skip_ws(sql + i);
                    v = *v == '=' ? skip_ws(v + 1) : "";
                    size_t idl = *v == '\'' ? strcspn(v + 1, "'") : 0;
                    if (idl && idl < sizeof c->rowid_arg && v[1 + idl] == '\'') {
                        snprintf(c->rowid_arg, sizeof c->rowid_arg, "%.*s", (int)idl, v + 1);
                        Moved *m = find_moved(c, c->rowid_arg);
                        o += sprintf(out + o, "='%s'", m ? m->now : c->rowid_arg);
                        i = (size_t)(v + 2 + idl - sql);
                    }
                    continue;
                }
            }
            memcpy(out + o, sql + i, len);
            o += len;
            i += len;
            continue;
        }
        int k = ch == ':' ? slot[nk] : -1;
        if (k < 0) {
            *order = realloc(*order, (*norder + 1) * sizeof(Bind *));
            (*order)[*norder] = b;
            k = (*norder)++;
            if (ch == ':') slot[nk] = k;
        }
        o += sprintf(out + o, "$%d", k + 1);
        i += len;
    }
    out[o] = 0;
    free(names);
    free(slot);
    return out;
}

static void build_params(Bind **order, int norder, int row, Params *p)
{
    memset(p, 0, sizeof *p);
    for (int i = 0; i < norder; i++) {
        Bind *b = order[i];
        params_add(p, b, b && b->rows ? row : 0);
    }
}

/* ---------------------------------------------------------------- running statements */

static int is_transaction_word(const char *s)
{
    s = skip_ws(s);
    return starts_word(s, "BEGIN") || starts_word(s, "START") || starts_word(s, "COMMIT") ||
           starts_word(s, "ROLLBACK") || starts_word(s, "END") || starts_word(s, "ABORT");
}

/* with AUTOCOMMIT off, changes stay in an open transaction until COMMIT or ROLLBACK */
static void implicit_begin(Conn *c, const char *sql)
{
    if (!c->autocommit && PQtransactionStatus(c->pg) == PQTRANS_IDLE && !is_transaction_word(sql))
        PQclear(PQexec(c->pg, "BEGIN"));
}

static int result_failed(Conn *c, PGresult *r)
{
    ExecStatusType st = PQresultStatus(r);
    if (st == PGRES_COMMAND_OK || st == PGRES_TUPLES_OK || st == PGRES_EMPTY_QUERY) return 0;
    set_err(c, r ? PQresultErrorMessage(r) : PQerrorMessage(c->pg));
    return 1;
}

static void free_results(PGresult **res, int n)
{
    for (int i = 0; i < n; i++) PQclear(res[i]);
    free(res);
}

/* USE name: the connection moves to that database */
static int use_database(Conn *c, const char *sql)
{
    char name[128], old[128];
    const char *s = skip_ws(sql + 3);
    size_t n = strcspn(s, "; \t\r\n");
    if (*s == '"') {
        s++;
        n = strcspn(s, "\"");
    }
    snprintf(name, sizeof name, "%.*s", (int)n, s);
    snprintf(old, sizeof old, "%s", c->db_name);
    snprintf(c->db_name, sizeof c->db_name, "%s", name);
    if (pg_connect(c) < 0) {
        snprintf(c->db_name, sizeof c->db_name, "%s", old);
        return -1;
    }
    return 0;
}

/*
 * Runs a statement, or with a name prepares it, so that it may fail without ending the caller's
 * transaction; NULL when it fails.
 */
static PGresult *try_exec(Conn *c, const char *name, const char *sql, Params *p)
{
    int intx = PQtransactionStatus(c->pg) == PQTRANS_INTRANS;
    if (intx) PQclear(PQexec(c->pg, "SAVEPOINT xg_try"));
    PGresult *r = name ? PQprepare(c->pg, name, sql, 0, NULL)
                       : PQexecParams(c->pg, sql, p->n, p->types, p->vals, p->lens, p->fmts, 0);
    if (PQresultStatus(r) != (name ? PGRES_COMMAND_OK : PGRES_TUPLES_OK)) {
        PQclear(r);
        r = NULL;
        if (intx) PQclear(PQexec(c->pg, "ROLLBACK TO SAVEPOINT xg_try"));
    }
    if (intx) PQclear(PQexec(c->pg, "RELEASE SAVEPOINT xg_try"));
    return r;
}

/* the query with a trailing ROWID column added, or NULL when it is no plain SELECT ... FROM */
static char *rowid_query(const char *q)
{
    const char *from = NULL;
    for (const char *f = q; !from && (f = strcasestr(f, "from")); f++)
        if (f > q && isspace((unsigned char)f[-1]) && isspace((unsigned char)f[4])) from = f;
    if (!starts_word(skip_ws(q), "SELECT") || !from) return NULL;
    char *alt = malloc(strlen(q) + 32);
    sprintf(alt, "%.*s, ctid::text AS \"ROWID\" %s", (int)(from - q), q, from);
    return alt;
}

/* every column but the trailing ROWID comes from one table */
static int one_table(PGresult *r)
{
    int nf = r ? PQnfields(r) : 0;
    for (int i = 0; i < nf - 1; i++)
        if (PQftable(r, i) == 0 || PQftable(r, i) != PQftable(r, 0)) return 0;
    return nf >= 2;
}

/* the same query with a trailing ROWID column, or NULL when it reads more than one table */
static PGresult *with_rowid(Conn *c, const char *q, Params *p)
{
    char *alt = rowid_query(q);
    PGresult *r = alt ? try_exec(c, NULL, alt, p) : NULL;
    free(alt);
    if (r && !one_table(r)) {
        PQclear(r);
        r = NULL;
    }
    return r;
}

/* the same INSERT returning the row id of its last row, or UPDATE by ROWID its row's new id; or NULL */
static PGresult *with_insert_id(Conn *c, const char *q, Params *p)
{
    const char *s = skip_ws(q);
    size_t len = strlen(s);
    int moves = starts_word(s, "UPDATE") && c->rowid_arg[0];
    while (len > 0 && (isspace((unsigned char)s[len - 1]) || s[len - 1] == ';')) len--;
    if (!(starts_word(s, "INSERT") || moves) || memchr(s, ';', len) || strcasestr(s, "returning")) return NULL;
    char *alt = malloc(len + 40);
    sprintf(alt, "%.*s RETURNING ctid::text AS %s", (int)len, s, moves ? "xg_moved" : "xg_rowid");
    PGresult *r = try_exec(c, NULL, alt, p);
    free(alt);
    return r;
}

enum { RUN_PLAIN, RUN_READER, RUN_NONQUERY };

/* a cursor name as the server takes it: quoted when it is no plain identifier */
static void cursor_name(const char *name, int n, char *out, size_t sz)
{
    int plain = n > 0 && !isdigit((unsigned char)name[0]);
    for (int i = 0; i < n; i++)
        if (!(isalnum((unsigned char)name[i]) || name[i] == '_')) plain = 0;
    if (plain) snprintf(out, sz, "%.*s", n, name);
    else snprintf(out, sz, "\"%.*s\"", n, name);
}

/* "FETCH n from name ;" and "CLOSE name" from the server and ref cursor readers */
static int cursor_statement(const char *s, char *sql, size_t sz)
{
    char name[260];
    const char *p, *e;
    long count = 0;
    if (starts_word(s, "FETCH")) {
        char *end;
        count = strtol(skip_ws(s + 5), &end, 10);
        p = skip_ws(end);
        if (end == skip_ws(s + 5) || !starts_word(p, "from")) return 0;
        p = skip_ws(p + 4);
    } else if (starts_word(s, "CLOSE")) {
        p = skip_ws(s + 5);
    } else
        return 0;
    e = p + strlen(p);
    while (e > p && (isspace((unsigned char)e[-1]) || e[-1] == ';')) e--;
    if (e == p || *p == '"') return 0;
    cursor_name(p, (int)(e - p), name, sizeof name);
    if (count) snprintf(sql, sz, "FETCH %ld FROM %s", count, name);
    else snprintf(sql, sz, "CLOSE %s", name);
    return 1;
}

/* ends the transaction begun for a procedure's ref cursors once none of them is open */
static void end_cursor_tx(Conn *c)
{
    if (!c->cursor_tx) return;
    PGresult *r = PQexec(c->pg, "SELECT count(*) FROM pg_cursors WHERE NOT is_holdable");
    if (PQresultStatus(r) == PGRES_TUPLES_OK && atoi(PQgetvalue(r, 0, 0)) == 0) {
        PQclear(PQexec(c->pg, "COMMIT"));
        c->cursor_tx = 0;
    }
    PQclear(r);
}

/* a statement name as SQL PREPARE stores it: folded to lower case unless quoted */
static void prepared_name(const char *s, char *name, size_t sz)
{
    s = skip_ws(s);
    if (*s == '"') {
        snprintf(name, sz, "%.*s", (int)strcspn(s + 1, "\""), s + 1);
        return;
    }
    snprintf(name, sz, "%.*s", (int)strcspn(s, "; \t\r\n"), s);
    for (char *q = name; *q; q++) *q = (char)tolower((unsigned char)*q);
}

/*
 * Runs one text and collects a result for each statement in it. Statements the stand-in answers
 * itself (USE, SET RETURN_ROWID, show version, "? name") are handled here. Returns < 0 on error.
 */
static int run(Conn *c, const char *sql, PGresult ***out, int *nout, int mode)
{
    PGresult **res = NULL;
    int n = 0, failed = 0, norder = 0;
    Bind **order = NULL;
    Params p;
    const char *s = skip_ws(sql);
    *out = NULL;
    *nout = 0;
    if (!c || !c->pg) return -1;
    if (starts_word(s, "USE")) return use_database(c, s);
    if (starts_word(s, "SET") && starts_word(skip_ws(s + 3), "RETURN_ROWID")) {
        c->return_rowid = starts_word(skip_ws(skip_ws(s + 3) + 12), "ON");
        if (c->return_rowid) c->nmoved = 0;
        return 0;
    }
    if (starts_word(s, "show") && starts_word(skip_ws(s + 4), "version")) s = "SELECT version()";
    char cursor_sql[300];
    if (cursor_statement(s, cursor_sql, sizeof cursor_sql)) {
        PGresult *r = PQexec(c->pg, cursor_sql);
        if (result_failed(c, r)) {
            PQclear(r);
            return -1;
        }
        *out = malloc(sizeof *res);
        (*out)[0] = r;
        *nout = 1;
        if (starts_word(s, "CLOSE")) end_cursor_tx(c);
        return 0;
    }
    implicit_begin(c, s);
    if (s[0] == '?') {
        /* "? name" runs the statement prepared under that name with the values bound by position */
        char name[128];
        prepared_name(s + 1, name, sizeof name);
        PGresult *d = PQdescribePrepared(c->pg, name);
        int np = PQresultStatus(d) == PGRES_COMMAND_OK ? PQnparams(d) : 0;
        PQclear(d);
        for (int i = 1; i <= np; i++) {
            order = realloc(order, (norder + 1) * sizeof(Bind *));
            order[norder++] = find_pos(c, i);
        }
        build_params(order, norder, c->batch_row, &p);
        res = malloc(sizeof *res);
        res[n++] = PQexecPrepared(c->pg, name, p.n, p.vals, p.lens, p.fmts, 0);
        failed = result_failed(c, res[0]);
        params_free(&p);
        free(order);
    } else {
        char *q = translate(c, s, starts_word(s, "PREPARE"), &order, &norder);
        if (starts_word(s, "PREPARE")) norder = 0;   /* its $n belong to the statement it prepares */
        build_params(order, norder, c->batch_row, &p);
        PGresult *alt = mode == RUN_READER && c->return_rowid ? with_rowid(c, q, &p)
                        : mode == RUN_NONQUERY                 ? with_insert_id(c, q, &p)
                                                               : NULL;
        if (alt) {
            res = malloc(sizeof *res);
            res[n++] = alt;
        } else if (norder == 0) {
            if (!PQsendQuery(c->pg, q)) {
                set_err(c, PQerrorMessage(c->pg));
                failed = 1;
            }
            for (PGresult *r; !failed && (r = PQgetResult(c->pg));) {
                res = realloc(res, (n + 1) * sizeof *res);
                res[n++] = r;
                if (result_failed(c, r)) failed = 1;
            }
            for (PGresult *r; failed && (r = PQgetResult(c->pg));) PQclear(r);
        } else {
            res = malloc(sizeof *res);
            res[n++] = PQexecParams(c->pg, q, p.n, p.types, p.vals, p.lens, p.fmts, 0);
            failed = result_failed(c, res[0]);
        }
        params_free(&p);
        free(q);
        free(order);
    }
    if (failed) {
        free_results(res, n);
        return -1;
    }
    *out = res;
    *nout = n;
    return 0;
}

static int affected(PGresult *r)
{
    const char *st = PQcmdStatus(r);
    if (PQresultStatus(r) == PGRES_TUPLES_OK && !starts_word(st, "INSERT") && !starts_word(st, "UPDATE") &&
        !starts_word(st, "DELETE"))
        return -1;
    const char *t = PQcmdTuples(r);
    return *t ? atoi(t) : 0;
}

EXPORT int XGC_Execute_no_query(void **p_conn, const char *sql)
{
    Conn *c = *p_conn;
    PGresult **res;
    int n, count = 0;
    int rc = run(c, sql, &res, &n, RUN_NONQUERY);
    clear_binds(c);
    if (rc < 0) return rc;
    for (int i = 0; i < n; i++) {
        PGresult *r = res[i];
        count = affected(r);
        if (PQnfields(r) == 1 && strcmp(PQfname(r, 0), "xg_rowid") == 0 && PQntuples(r) > 0)
            snprintf(c->last_id, sizeof c->last_id, "%s", PQgetvalue(r, PQntuples(r) - 1, 0));
        if (PQnfields(r) == 1 && strcmp(PQfname(r, 0), "xg_moved") == 0 && PQntuples(r) == 1)
            row_moved(c, PQgetvalue(r, 0, 0));
    }
    free_results(res, n);
    return count < 0 ? 0 : count;
}

EXPORT int XGC_GetLastInsertId(void **p_conn, char *out)
{
    Conn *c = *p_conn;
    snprintf(out, 32, "%s", c ? c->last_id : "");
    return 0;
}

static int scalar_type(Oid t)
{
    switch (t) {
    case 16: return S_BOOL;
    case 21: return S_I2;
    case 23: return S_I4;
    case 20: return S_I8;
    case 1700: return S_NUM;
    case 700: return S_R4;
    case 701: return S_R8;
    case 1082: return S_DATE;
    case 1083: return S_TIME;
    case 1114: case 1184: return S_DATETIME;
    case 2950: return S_GUID;
    case 17: return S_BINARY;
    default: return S_CHAR;
    }
}

EXPORT int XGC_Execute_query_with_one(void **p_conn, const char *sql, char *re_val, int *type)
{
    Conn *c = *p_conn;
    PGresult **res;
    int n;
    int rc = run(c, sql, &res, &n, RUN_PLAIN);
    clear_binds(c);
    if (rc < 0) return rc;
    PGresult *r = NULL;
    for (int i = 0; i < n; i++)
        if (PQresultStatus(res[i]) == PGRES_TUPLES_OK) r = res[i];
    re_val[0] = 0;
    if (!r || PQntuples(r) == 0 || PQnfields(r) == 0) *type = S_EMPTY;
    else if (PQgetisnull(r, 0, 0)) *type = S_NULL;
    else {
        *type = scalar_type(PQftype(r, 0));
        const char *v = PQgetvalue(r, 0, 0);
        if (*type == S_BOOL) v = v[0] == 't' ? "T" : "F";
        snprintf(re_val, 4000, "%s", v);
    }
    free_results(res, n);
    return 0;
}

/* ---------------------------------------------------------------- results */

static Result *new_result(Conn *c, PGresult **res, int n)
{
    Result *r = calloc(1, sizeof *r);
    r->conn = c;
    r->res = res;
    r->nres = n;
    r->row = -1;
    return r;
}

/* a result holding one server result */
static Result *single_result(Conn *c, PGresult *r)
{
    PGresult **res = malloc(sizeof *res);
    res[0] = r;
    return new_result(c, res, 1);
}

static PGresult *cur(Result *r)
{
    return r && r->cur < r->nres ? r->res[r->cur] : NULL;
}

static void result_counts(Result *r, int *fields, int64_t *rows, int *aff)
{
    PGresult *p = cur(r);
    *fields = p ? PQnfields(p) : 0;
    *rows = p ? PQntuples(p) : 0;
    *aff = p ? affected(p) : 0;
}

EXPORT int XGC_ExecwithDataReader(void **p_conn, const char *sql, void **out, int *field_num, int64_t *rowcount,
                                  int *affected_num)
{
    Conn *c = *p_conn;
    PGresult **res;
    int n;
    *out = NULL;
    int rc = run(c, sql, &res, &n, RUN_READER);
    clear_binds(c);
    if (rc < 0) return rc;
    Result *r = new_result(c, res, n);
    result_counts(r, field_num, rowcount, affected_num);
    *out = r;
    return 0;
}

EXPORT int XGC_ReadNext(void **p_res)
{
    Result *r = *p_res;
    PGresult *p = cur(r);
    if (!p) return 100;
    if (r->row < PQntuples(p)) r->row++;
    return r->row < PQntuples(p) ? 0 : 100;
}

EXPORT int XGC_NextResult(void **p_res)
{
    Result *r = *p_res;
    if (!r || r->cur + 1 >= r->nres) return 100;
    r->cur++;
    r->row = -1;
    free(r->info);
    r->info = NULL;
    return 0;
}

static int sql_kind(const char *status)
{
    if (starts_word(status, "INSERT")) return 1;
    if (starts_word(status, "UPDATE")) return 2;
    if (starts_word(status, "DELETE")) return 3;
    if (starts_word(status, "SELECT") || starts_word(status, "FETCH")) return 4;
    return 5;
}

EXPORT int XGC_getResultRet(void **p_res, int *sql_type, int *field_num, int *rowcount, int *effect_num,
                            char *insert_rowid)
{
    Result *r = *p_res;
    PGresult *p = cur(r);
    int64_t rows;
    result_counts(r, field_num, &rows, effect_num);
    *rowcount = (int)rows;
    *sql_type = p ? sql_kind(PQcmdStatus(p)) : 5;
    insert_rowid[0] = 0;
    return 0;
}

EXPORT int XGC_FreeRowset(void **p_res)
{
    Result *r = *p_res;
    if (!r) return 0;
    free_results(r->res, r->nres);
    free(r->info);
    free(r);
    *p_res = NULL;
    return 0;
}

static int xg_type(Oid t, const char *typname)
{
    if (typname && strcmp(typname, "clob") == 0) return C_CLOB;
    if (typname && strcmp(typname, "blob") == 0) return C_BLOB;
    switch (t) {
    case 16: return C_BOOL;
    case 21: return C_SHORT;
    case 23: case 26: return C_INTEGER;
    case 20: return C_BIGINT;
    case 700: return C_FLOAT;
    case 701: return C_DOUBLE;
    case 1700: case 790: return C_NUMERIC;
    case 1082: return C_DATE;
    case 1083: return C_TIME;
    case 1266: return C_TIME_TZ;
    case 1114: return C_DATETIME_AS_LONG;
    case 1184: return C_DATETIME_TZ;
    case 1186: return C_INTERVAL_D2S;
    case 17: return C_BINARY;
    case 2950: return C_GUID;
    case 600: return C_POINT;
    case 601: return C_LSEG;
    case 628: return C_LINE;
    case 603: return C_BOX;
    case 602: return C_PATH;
    case 604: return C_POLYGON;
    case 718: return C_CIRCLE;
    /* arrays: 10000 + the element's code */
    case 1000: return 10000 + C_BOOL;
    case 1005: return 10000 + C_SHORT;
    case 1007: return 10000 + C_INTEGER;
    case 1016: return 10000 + C_BIGINT;
    case 1021: return 10000 + C_FLOAT;
    case 1022: return 10000 + C_DOUBLE;
    case 1231: return 10000 + C_NUMERIC;
    case 1182: return 10000 + C_DATE;
    case 1183: return 10000 + C_TIME;
    case 1115: return 10000 + C_DATETIME_AS_LONG;
    case 1187: return 10000 + C_INTERVAL_D2S;
    case 2951: return 10000 + C_GUID;
    case 1009: case 1015: case 1014: return 10000 + C_CHAR;
    default: return C_CHAR;
    }
}

/* column types, base tables and flags of the current result, from the server's catalog */
static ColInfo *col_info(Result *r)
{
    PGresult *p = cur(r);
    if (!p) return NULL;
    if (r->info) return r->info;
    int nf = PQnfields(p);
    ColInfo *info = calloc(nf ? nf : 1, sizeof *info);
    char oids[1024] = "{";
    for (int i = 0; i < nf; i++) {
        int mod = PQfmod(p, i), sz = PQfsize(p, i);
        info[i].xgtype = xg_type(PQftype(p, i), NULL);
        info[i].size = sz > 0 ? sz : mod >= 4 ? mod - 4 : -1;
        snprintf(info[i].column, sizeof info[i].column, "%s", PQfname(p, i));
        Oid t = PQftable(p, i);
        if (t && strlen(oids) < sizeof oids - 16) sprintf(oids + strlen(oids), "%s%u", oids[1] ? "," : "", t);
    }
    strcat(oids, "}");
    if (oids[1] && r->conn && r->conn->pg && PQtransactionStatus(r->conn->pg) != PQTRANS_INERROR &&
        PQtransactionStatus(r->conn->pg) != PQTRANS_ACTIVE) {
        const char *vals[1] = {oids};
        PGresult *q = PQexecParams(
            r->conn->pg,
            "SELECT a.attrelid, a.attnum, c.relname, a.attname, t.typname, a.attnotnull,"
            " EXISTS (SELECT 1 FROM pg_index i WHERE i.indrelid = a.attrelid AND i.indisprimary AND a.attnum = ANY (i.indkey)),"
            " EXISTS (SELECT 1 FROM pg_index i WHERE i.indrelid = a.attrelid AND i.indisunique AND a.attnum = ANY (i.indkey)),"
            " a.attidentity <> '' OR COALESCE(pg_get_expr(d.adbin, d.adrelid) LIKE 'nextval%', false),"
            " t.typcategory = 'S' AND a.atttypmod < 0 OR t.typname IN ('bytea', 'clob', 'blob')"
            " FROM pg_attribute a JOIN pg_class c ON c.oid = a.attrelid JOIN pg_type t ON t.oid = a.atttypid"
            " LEFT JOIN pg_attrdef d ON d.adrelid = a.attrelid AND d.adnum = a.attnum"
            " WHERE a.attrelid = ANY ($1::oid[]) AND a.attnum > 0",
            1, NULL, vals, NULL, NULL, 0);
        for (int k = 0; PQresultStatus(q) == PGRES_TUPLES_OK && k < PQntuples(q); k++) {
            Oid rel = (Oid)strtoul(PQgetvalue(q, k, 0), NULL, 10);
            int num = atoi(PQgetvalue(q, k, 1));
            for (int i = 0; i < nf; i++) {
                if (PQftable(p, i) != rel || PQftablecol(p, i) != num) continue;
                ColInfo *ci = &info[i];
                ci->xgtype = xg_type(PQftype(p, i), PQgetvalue(q, k, 4));
                snprintf(ci->table, sizeof ci->table, "%s", PQgetvalue(q, k, 2));
                snprintf(ci->column, sizeof ci->column, "%s", PQgetvalue(q, k, 3));
                ci->flags = (PQgetvalue(q, k, 5)[0] == 't' ? 2 : 0) | (PQgetvalue(q, k, 6)[0] == 't' ? 4 : 0) |
                            (PQgetvalue(q, k, 8)[0] == 't' ? 8 : 0) | (PQgetvalue(q, k, 9)[0] == 't' ? 32 : 0) |
                            (PQgetvalue(q, k, 7)[0] == 't' ? 64 : 0);
            }
        }
        PQclear(q);
    }
    r->info = info;
    return info;
}

static int bad_col(Result *r, int col)
{
    PGresult *p = cur(r);
    return !p || col < 1 || col > PQnfields(p);
}

EXPORT int XGC_getResultcolseq(void **p_res, const char *name)
{
    Result *r = *p_res;
    PGresult *p = cur(r);
    for (int i = 0; p && i < PQnfields(p); i++)
        if (strcasecmp(PQfname(p, i), name) == 0) return i + 1;
    return -1;
}

EXPORT int XGC_getResultcolname(void **p_res, int col, char *name)
{
    Result *r = *p_res;
    if (bad_col(r, col)) return -15;
    snprintf(name, 128, "%s", PQfname(cur(r), col - 1));
    return 0;
}

EXPORT int XGC_getResultcolType(void **p_res, int col, int *type)
{
    Result *r = *p_res;
    if (bad_col(r, col)) return -15;
    *type = col_info(r)[col - 1].xgtype;
    return 0;
}

EXPORT int XGC_getResultColInfo(void **p_res, int col, char *table, char *column, char *alias, int *type, int *size,
                                int *flags)
{
    Result *r = *p_res;
    if (bad_col(r, col)) return -15;
    ColInfo *ci = &col_info(r)[col - 1];
    snprintf(table, 128, "%s", ci->table);
    snprintf(column, 128, "%s", ci->column);
    snprintf(alias, 128, "%s", PQfname(cur(r), col - 1));
    *type = ci->xgtype;
    *size = ci->size;
    *flags = ci->flags;
    return 0;
}

static int put_bytes(const char *v, int n, char *buf, int max, int *len)
{
    *len = n;
    if (n > max) return -12;
    memcpy(buf, v, n);
    if (n < max) buf[n] = 0;
    return 0;
}

static int as_integer(const char *v, Oid t, long long *out)
{
    char *end;
    if (t == 16) {
        *out = v[0] == 't';
        return 0;
    }
    *out = strtoll(v, &end, 10);
    return (end == v || *skip_ws(end)) ? -13 : 0;
}

EXPORT int XGC_GetData(void **p_res, int col, int ctype, char *buf, int max, int *len)
{
    Result *r = *p_res;
    if (bad_col(r, col)) return -15;
    PGresult *p = cur(r);
    if (r->row < 0 || r->row >= PQntuples(p)) return -15;
    if (PQgetisnull(p, r->row, col - 1)) {
        *len = 0;
        return -11;
    }
    const char *v = PQgetvalue(p, r->row, col - 1);
    int vlen = PQgetlength(p, r->row, col - 1);
    Oid t = PQftype(p, col - 1);
    unsigned char *raw = NULL;
    size_t rawlen = vlen;
    if (t == 17 && (ctype == T_BINARY || ctype == T_VARBINARY || ctype == T_BLOB || ctype == T_CLOB)) {
        raw = PQunescapeBytea((const unsigned char *)v, &rawlen);
        v = (const char *)raw;
    }
    char *conv = NULL;
    if (t == 1000) {
        /* a boolean array in the true/false words the provider's array parser reads */
        conv = malloc(vlen * 5 + 1);
        size_t k = 0;
        for (int i = 0; i < vlen; i++)
            k += v[i] == 't' ? sprintf(conv + k, "true") : v[i] == 'f' ? sprintf(conv + k, "false") : sprintf(conv + k, "%c", v[i]);
        v = conv;
        vlen = (int)k;
        rawlen = k;
    }
    long long iv;
    int rc = 0;
    switch (ctype) {
    case T_TINYINT:
        if (max < 1) rc = -12;
        else if (t == 16) buf[0] = v[0] == 't' ? 'T' : 'F';
        else if (as_integer(v, t, &iv) == 0) buf[0] = (char)iv;
        else buf[0] = v[0];
        *len = 1;
        break;
    case T_SMALLINT:
    case T_INT:
    case T_BIGINT: {
        int sz = ctype == T_SMALLINT ? 2 : ctype == T_INT ? 4 : 8;
        if (as_integer(v, t, &iv) < 0) {
            rc = -13;
            break;
        }
        if ((sz == 2 && (iv < INT16_MIN || iv > INT16_MAX)) || (sz == 4 && (iv < INT32_MIN || iv > INT32_MAX))) {
            rc = -13;
            break;
        }
        if (max < sz) {
            rc = -12;
            break;
        }
        int16_t s16 = (int16_t)iv;
        int32_t s32 = (int32_t)iv;
        int64_t s64 = iv;
        memcpy(buf, sz == 2 ? (void *)&s16 : sz == 4 ? (void *)&s32 : (void *)&s64, sz);
        *len = sz;
        break;
    }
    case T_REAL:
    case T_DOUBLE: {
        char *end;
        double d = strtod(v, &end);
        if (end == v) {
            rc = -13;
            break;
        }
        float f = (float)d;
        int sz = ctype == T_REAL ? 4 : 8;
        if (max < sz) {
            rc = -12;
            break;
        }
        memcpy(buf, ctype == T_REAL ? (void *)&f : (void *)&d, sz);
        *len = sz;
        break;
    }
    case T_DATETIME:
    case T_DATE: {
        int y, mo, d;
        int64_t ms;
        int kind = parse_datetime(v, &y, &mo, &d, &ms);
        if (kind < 0) rc = -13;
        else if (kind == 1 && max >= 12) {
            int32_t ymd[3] = {y, mo, d};
            memcpy(buf, ymd, 12);
            *len = 12;
        } else if (max >= 8) {
            int64_t total = days_from_civil(y, mo, d) * 86400000LL + ms;
            memcpy(buf, &total, 8);
            *len = 8;
        } else rc = -12;
        break;
    }
    case T_ID2S: {
        int64_t us = parse_interval(v);
        if (max < 8) rc = -12;
        else memcpy(buf, &us, 8), *len = 8;
        break;
    }
    case T_VARBINARY: {
        int off = *len;
        if (off < 0 || off > (int)rawlen) {
            rc = -18;
            break;
        }
        int n = (int)rawlen - off < max ? (int)rawlen - off : max;
        memcpy(buf, v + off, n);
        *len = n;
        break;
    }
    case T_BLOB:
    case T_CLOB:
        if (max == 8) {
            /* the buffer holds the handle of the LOB that receives the value */
            Lob *l;
            memcpy(&l, buf, sizeof l);
            l->len = l->wpos = l->rpos = 0;
            lob_put(l, v, (int)rawlen);
            l->rpos = 0;
            *len = (int)rawlen;
        } else if ((int)rawlen > max) {
            memcpy(buf, v, max);
            *len = (int)rawlen - max;
            rc = 98;
        } else {
            memcpy(buf, v, rawlen);
            *len = (int)rawlen;
        }
        break;
    case T_BINARY:
        rc = put_bytes(v, (int)rawlen, buf, max, len);
        break;
    default:             /* text: VarChar, Char, Numeric and the rest */
        if (vlen == 0) {
            if (max < 1) rc = -12;
            else buf[0] = 0;
            *len = 1;
        } else rc = put_bytes(v, vlen, buf, max, len);
        break;
    }
    if (raw) PQfreemem(raw);
    free(conv);
    return rc;
}

/* ---------------------------------------------------------------- binding */

/* bytes a value of a fixed-size type takes, whatever length the caller passes with it */
static int fixed_size(int type)
{
    switch (type) {
    case T_BOOL: return 1;
    case T_TINYINT: case T_CHARN1: case T_SMALLINT: return 2;
    case T_INT: case T_REAL: return 4;
    case T_BIGINT: case T_DOUBLE: case T_BLOB: case T_CLOB: return 8;
    default: return 0;
    }
}

static int bind(Conn *c, int pos, const char *name, int dir, int type, char *value, int size, int *rlen)
{
    if (!c) return -1;
    Bind *b = new_bind(c, pos, name);
    b->dir = dir;
    b->type = type;
    b->elsz = size;
    b->vals = calloc(1, sizeof(char *));
    b->lens = calloc(1, sizeof(int));
    if (dir != DIR_OUTPUT && dir != DIR_RETURN && type != T_EMPTY) {
        int n = fixed_size(type) > *rlen ? fixed_size(type) : *rlen;
        b->vals[0] = dupn(value, n);
        b->lens[0] = n;
    }
    b->out = value;
    b->cap = size;
    b->rlen = rlen;
    return 0;
}

EXPORT int XGC_BindParamByPos(void **p_conn, int no, int dir, int type, char *value, int size, int *rlen)
{
    return bind(*p_conn, no, NULL, dir, type, value, size, rlen);
}

EXPORT int XGC_BindParamByName(void **p_conn, const char *name, int dir, int type, char *value, int size, int *rt_code,
                               int *rlen)
{
    if (name && name[0] == ':') name++;
    *rt_code = 0;
    return bind(*p_conn, 0, name, dir, type, value, size, rlen);
}

EXPORT int XGC_BindParamArrayByPos(void **p_conn, int no, int num, int dir, int type, int rows, char *values, int elsz,
                                   char *lens)
{
    Conn *c = *p_conn;
    (void)num;
    if (!c || rows <= 0) return -1;
    Bind *b = new_bind(c, no, NULL);
    b->dir = dir;
    b->type = type;
    b->elsz = elsz;
    b->rows = rows;
    b->vals = calloc(rows, sizeof(char *));
    b->lens = calloc(rows, sizeof(int));
    int prefixed = type == T_VARCHAR || type == T_CHAR || type == T_BINARY, fixed = fixed_size(type) || type == T_DATETIME;
    size_t off = 0;
    for (int r = 0; r < rows; r++) {
        int32_t len;
        memcpy(&len, lens + 4 * r, 4);
        if (prefixed) {
            /* a 4-byte length, then the bytes */
            memcpy(&len, values + off, 4);
            b->vals[r] = dupn(values + off + 4, len);
            off += 4 + len;
        } else if (fixed) {
            /* elsz bytes a row; a length of 0 marks a NULL */
            if (len > 0) b->vals[r] = dupn(values + (size_t)r * elsz, elsz);
            len = elsz;
        } else {
            /* text forms packed end to end */
            b->vals[r] = dupn(values + off, len);
            off += len;
        }
        b->lens[r] = len;
    }
    return 0;
}

/* runs the statement once for each row of the array-bound values; the rows affected in all */
EXPORT int XGC_ExecBatch(void **p_conn, const char *sql, int count)
{
    Conn *c = *p_conn;
    int total = 0, rc = 0;
    for (int r = 0; r < count && rc == 0; r++) {
        PGresult **res;
        int n;
        c->batch_row = r;
        rc = run(c, sql, &res, &n, RUN_PLAIN);
        for (int i = 0; rc == 0 && i < n; i++) total += affected(res[i]) > 0 ? affected(res[i]) : 0;
        if (rc == 0) free_results(res, n);
    }
    c->batch_row = 0;
    clear_binds(c);
    return rc < 0 ? rc : total;
}

EXPORT int XGC_UnPrepare(void **p_conn, const char *name);

/* prepares a query under a name of the stand-in's own, written into the caller's buffer */
EXPORT int XGC_Prepare2(void **p_conn, const char *sql, char *name)
{
    Conn *c = *p_conn;
    Bind **order;
    int norder;
    if (!c || !c->pg) return -1;
    snprintf(name, 100, "xgprep%d", ++c->prep_seq);
    implicit_begin(c, sql);
    char *q = translate(c, skip_ws(sql), 1, &order, &norder);
    free(order);
    PGresult *r = NULL;
    char *alt = c->return_rowid ? rowid_query(q) : NULL;
    if (alt) {
        /* a single-table query gets a trailing ROWID column */
        r = try_exec(c, name, alt, NULL);
        free(alt);
        int ok = r != NULL;
        PQclear(r);
        if (ok) {
            PGresult *d = PQdescribePrepared(c->pg, name);
            ok = one_table(d);
            PQclear(d);
            if (ok) {
                free(q);
                return 0;
            }
            XGC_UnPrepare(p_conn, name);
        }
    }
    r = PQprepare(c->pg, name, q, 0, NULL);
    free(q);
    int rc = result_failed(c, r) ? -1 : 0;
    PQclear(r);
    return rc;
}

EXPORT int XGC_UnPrepare(void **p_conn, const char *name)
{
    Conn *c = *p_conn;
    char sql[160];
    if (!c || !c->pg) return -1;
    snprintf(sql, sizeof sql, "DEALLOCATE \"%s\"", name);
    PGresult *r = PQexec(c->pg, sql);
    int rc = result_failed(c, r) ? -1 : 0;
    PQclear(r);
    return rc;
}

/* ---------------------------------------------------------------- server cursors */

EXPORT int XGC_ExecwithServerCursorReader(void **p_conn, const char *sql, const char *cursor, void **out, int *field_num,
                                          int64_t *rowcount, int *affected_num)
{
    Conn *c = *p_conn;
    Bind **order;
    int norder;
    char name[260];
    *out = NULL;
    if (!c || !c->pg) return -1;
    implicit_begin(c, sql);
    cursor_name(cursor, (int)strlen(cursor), name, sizeof name);
    char *q = translate(c, skip_ws(sql), 0, &order, &norder);
    char *decl = malloc(strlen(q) + 300);
    sprintf(decl, "DECLARE %s NO SCROLL CURSOR WITH HOLD FOR %s", name, q);
    Params p;
    build_params(order, norder, 0, &p);
    PGresult *r = PQexecParams(c->pg, decl, p.n, p.types, p.vals, p.lens, p.fmts, 0);
    params_free(&p);
    free(order);
    free(q);
    free(decl);
    clear_binds(c);
    if (result_failed(c, r)) {
        PQclear(r);
        return -1;
    }
    PQclear(r);
    /* the columns come with the result; the rows with each FETCH */
    r = PQdescribePortal(c->pg, skip_ws(cursor));
    if (PQresultStatus(r) != PGRES_COMMAND_OK) {
        PQclear(r);
        char q2[300];
        snprintf(q2, sizeof q2, "FETCH 0 FROM %s", name);
        r = PQexec(c->pg, q2);
    }
    Result *rs = single_result(c, r);
    *field_num = PQnfields(r);
    *rowcount = 0;
    *affected_num = -1;
    *out = rs;
    return 0;
}

/* runs a FETCH and puts its rows in place of the result's; the number of rows that came */
EXPORT int XGC_FetchServerCursorRowset_V2(void **p_conn, const char *sql, void **p_res)
{
    Conn *c = *p_conn;
    Result *r = *p_res;
    PGresult **res;
    int n;
    if (!r) return -1;
    if (run(c, sql, &res, &n, RUN_PLAIN) < 0) return -1;
    PGresult *rows = res[n - 1];
    res[n - 1] = NULL;
    free_results(res, n - 1);
    PQclear(r->res[r->cur]);
    r->res[r->cur] = rows;
    r->row = -1;
    return PQntuples(rows);
}

EXPORT int XGC_FetchRefCursorHead(void **p_conn, const char *cursor, void **out, int *field_num, int64_t *rowcount,
                                  int *cache)
{
    Conn *c = *p_conn;
    char name[260], sql[300];
    *out = NULL;
    if (!c || !c->pg) return -1;
    cursor_name(cursor, (int)strlen(cursor), name, sizeof name);
    snprintf(sql, sizeof sql, "FETCH %d FROM %s", *cache > 0 ? *cache : 200, name);
    PGresult *r = PQexec(c->pg, sql);
    if (result_failed(c, r)) {
        PQclear(r);
        return -1;
    }
    *out = single_result(c, r);
    *field_num = PQnfields(r);
    *rowcount = PQntuples(r);
    *cache = PQntuples(r);
    return 0;
}

/* ---------------------------------------------------------------- stored procedures */

/* writes a returned value into an output buffer in the encoding the caller reads back */
static int write_out(Bind *b, PGresult *r, int col)
{
    char tmp[64];
    const char *v;
    int n = 0;
    if (!b->out || !b->rlen || b->type == T_EMPTY) return 0;
    if (!r || col >= PQnfields(r) || PQntuples(r) == 0 || PQgetisnull(r, 0, col)) {
        *b->rlen = 0;
        return 0;
    }
    v = PQgetvalue(r, 0, col);
    const void *src = tmp;
    long long iv = 0;
    switch (b->type) {
    case T_BOOL:
        tmp[0] = v[0] == 't' ? 'T' : 'F';
        n = 1;
        break;
    case T_TINYINT:
    case T_CHARN1: {
        char *end;
        iv = strtoll(v, &end, 10);
        uint16_t ch = (uint16_t)(end != v && !*end ? iv : (unsigned char)v[0]);
        memcpy(tmp, &ch, 2);
        n = 2;
        break;
    }
    case T_SMALLINT:
    case T_INT:
    case T_BIGINT: {
        as_integer(v, PQftype(r, col), &iv);
        int16_t s16 = (int16_t)iv;
        int32_t s32 = (int32_t)iv;
        int64_t s64 = iv;
        n = b->type == T_SMALLINT ? 2 : b->type == T_INT && b->cap < 8 ? 4 : 8;
        memcpy(tmp, n == 2 ? (void *)&s16 : n == 4 ? (void *)&s32 : (void *)&s64, n);
        break;
    }
    case T_REAL:
    case T_DOUBLE: {
        double d = strtod(v, NULL);
        float f = (float)d;
        n = b->type == T_REAL ? 4 : 8;
        memcpy(tmp, n == 4 ? (void *)&f : (void *)&d, n);
        break;
    }
    case T_DATETIME:
    case T_DATE:
    case T_TIME: {
        int y = 1970, mo = 1, d = 1, hh = 0, mi = 0;
        int64_t ms = 0;
        double ss = 0;
        int kind = b->type == T_TIME ? 2 : parse_datetime(v, &y, &mo, &d, &ms);
        if (kind == 2) {
            sscanf(v, "%d:%d:%lf", &hh, &mi, &ss);
            int32_t t = (int32_t)((hh * 3600 + mi * 60) * 1000 + (int)(ss * 1000 + 0.5));
            memcpy(tmp, &t, 4);
            n = 4;
        } else if (kind == 1 && b->cap >= 12) {
            int32_t ymd[3] = {y, mo, d};
            memcpy(tmp, ymd, 12);
            n = 12;
        } else {
            int64_t total = days_from_civil(y, mo, d) * 86400000LL + ms;
            /* a return value travels in milliseconds, the other directions in microseconds */
            if (b->type == T_DATETIME && b->dir != DIR_RETURN) total *= 1000;
            memcpy(tmp, &total, 8);
            n = 8;
        }
        break;
    }
    default:             /* text: strings, numerics, ref cursor names */
        src = v;
        n = PQgetlength(r, 0, col);
        if (n == 0) {
            src = "";
            n = 1;
        }
        break;
    }
    *b->rlen = n;
    if (n > b->cap) return -12;
    memcpy(b->out, src, n);
    return 0;
}

/* "execute name ( :a,:b)": calls the server's function or procedure with the values bound by name */
EXPORT int XGC_Execute_procesure(void **p_conn, const char *sql, void **para)
{
    Conn *c = *p_conn;
    char name[200], kind = 'f';
    Bind *list[256];
    int nlist = 0, rc = 0, cursors = 0;
    (void)para;
    if (!c || !c->pg) return -1;
    const char *s = skip_ws(sql);
    if (starts_word(s, "execute")) s = skip_ws(s + 7);
    size_t nlen = strcspn(s, " (\t");
    snprintf(name, sizeof name, "%.*s", (int)nlen, s);
    for (const char *p = strchr(s, '('); p && (p = strchr(p, ':')) && nlist < 256;) {
        p++;
        size_t len = strspn(p, "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789_");
        list[nlist++] = find_named(c, p, (int)len);
        p += len;
    }
    for (int i = 0; i < c->nbinds; i++)
        if (c->binds[i].type == T_REFCURSOR) cursors = 1;
    /* a procedure's ref cursors stay open after the call, so it runs in a transaction of its own */
    if (cursors && PQtransactionStatus(c->pg) == PQTRANS_IDLE) {
        PQclear(PQexec(c->pg, "BEGIN"));
        c->cursor_tx = 1;
    } else
        implicit_begin(c, sql);

    char lower[200], *dot;
    snprintf(lower, sizeof lower, "%s", (dot = strrchr(name, '.')) ? dot + 1 : name);
    for (char *q = lower; *q; q++) *q = (char)tolower((unsigned char)*q);
    const char *kv[1] = {lower};
    PGresult *k = PQexecParams(c->pg, "SELECT prokind FROM pg_proc WHERE proname = $1 LIMIT 1", 1, NULL, kv, NULL,
                               NULL, 0);
    if (PQresultStatus(k) == PGRES_TUPLES_OK && PQntuples(k) > 0) kind = PQgetvalue(k, 0, 0)[0];
    PQclear(k);

    char *call = malloc(strlen(name) + 32 + nlist * 8);
    int o = sprintf(call, kind == 'p' ? "CALL %s(" : "SELECT * FROM %s(", name);
    Params p;
    memset(&p, 0, sizeof p);
    for (int i = 0; i < nlist; i++) {
        Bind *b = list[i];
        if (kind != 'p' && b && (b->dir == DIR_OUTPUT || b->dir == DIR_RETURN)) continue;
        params_add(&p, b, 0);
        o += sprintf(call + o, "%s$%d", p.n > 1 ? "," : "", p.n);
    }
    strcpy(call + o, ")");
    PGresult *r = PQexecParams(c->pg, call, p.n, p.types, p.vals, p.lens, p.fmts, 0);
    free(call);
    params_free(&p);
    if (result_failed(c, r)) {
        PQclear(r);
        clear_binds(c);
        return -1;
    }
    /* the returned columns go to the output binds in call order, then to the return value */
    int col = 0;
    for (int i = 0; i < nlist; i++)
        if (list[i] && list[i]->dir != DIR_INPUT && write_out(list[i], r, col++) < 0) rc = -12;
    for (int i = 0; i < c->nbinds; i++) {
        int listed = 0;
        for (int j = 0; j < nlist; j++) listed |= list[j] == &c->binds[i];
        if (!listed && c->binds[i].dir == DIR_RETURN && write_out(&c->binds[i], r, col++) < 0) rc = -12;
    }
    PQclear(r);
    clear_binds(c);
    return rc;
}
