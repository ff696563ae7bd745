/* Stand-in for the device's crypt32.dll: certificate contexts and their names, over OpenSSL. */
#define OPENSSL_SUPPRESS_DEPRECATED
#include "device.h"
#include <openssl/bio.h>
#include <openssl/objects.h>
#include <openssl/x509.h>
#include <stdlib.h>
#include <string.h>

#define CRYPT_E_ASN1_BADTAG 0x8009310Bu
#define CERT_NAME_RDN_TYPE 2
#define CERT_NAME_ATTR_TYPE 3
#define CERT_NAME_SIMPLE_DISPLAY_TYPE 4
#define CERT_NAME_ISSUER_FLAG 1
#define CERT_X500_NAME_STR 3

/* CERT_CONTEXT as the device lays it out, with the parsed certificate behind it. */
typedef struct {
    DWORD encodingType;
    unsigned char *encoded;
    DWORD encodedLength;
    void *info, *store;
    X509 *x509;
} CERT_CONTEXT;

CERT_CONTEXT *CertCreateCertificateContext(DWORD encodingType, const unsigned char *encoded, DWORD length)
{
    const unsigned char *p = encoded;
    X509 *x = d2i_X509(NULL, &p, (long)length);
    if (!x) { dev_error(CRYPT_E_ASN1_BADTAG); return NULL; }
    CERT_CONTEXT *c = calloc(1, sizeof *c);
    c->encodingType = encodingType;
    c->encoded = malloc(length);
    memcpy(c->encoded, encoded, length);
    c->encodedLength = length;
    c->x509 = x;
    dev_error(0);
    return c;
}

BOOL CertFreeCertificateContext(CERT_CONTEXT *c)
{
    if (c) { X509_free(c->x509); free(c->encoded); free(c); }
    dev_error(0);
    return 1;
}

/* An attribute's name as the device writes it in X.500 strings. */
static const char *attribute_name(int nid)
{
    switch (nid) {
    case NID_commonName: return "CN";
    case NID_organizationName: return "O";
    case NID_organizationalUnitName: return "OU";
    case NID_countryName: return "C";
    case NID_localityName: return "L";
    case NID_stateOrProvinceName: return "S";
    case NID_streetAddress: return "STREET";
    case NID_pkcs9_emailAddress: return "E";
    case NID_domainComponent: return "DC";
    default: return "OID.";
    }
}

/* "CN=..., O=..." (CERT_X500_NAME_STR, in the certificate's order; values with separators are quoted), or one
 * attribute: the common name, the asked one, or for the display name the first there is. */
static char *name_text(X509_NAME *name, DWORD type, const void *param)
{
    int count = X509_NAME_entry_count(name);
    if (type == CERT_NAME_RDN_TYPE) {
        BIO *bio = BIO_new(BIO_s_mem());
        for (int i = 0; i < count; i++) {
            X509_NAME_ENTRY *e = X509_NAME_get_entry(name, i);
            ASN1_OBJECT *obj = X509_NAME_ENTRY_get_object(e);
            char oid[80];
            OBJ_obj2txt(oid, sizeof oid, obj, 1);
            const char *label = attribute_name(OBJ_obj2nid(obj));
            unsigned char *value = NULL;
            ASN1_STRING_to_UTF8(&value, X509_NAME_ENTRY_get_data(e));
            const char *v = value ? (const char *)value : "";
            int quote = strpbrk(v, ",+=\"\n<>#;") || v[0] == ' ' || (v[0] && v[strlen(v) - 1] == ' ');
            if (i > 0) BIO_puts(bio, X509_NAME_ENTRY_set(e) == X509_NAME_ENTRY_set(X509_NAME_get_entry(name, i - 1)) ? " + " : ", ");
            BIO_printf(bio, "%s%s=%s%s%s", label, strcmp(label, "OID.") ? "" : oid, quote ? "\"" : "", v, quote ? "\"" : "");
            OPENSSL_free(value);
        }
        char *text = calloc(1, (size_t)BIO_pending(bio) + 1);
        BIO_read(bio, text, BIO_pending(bio));
        BIO_free(bio);
        return text;
    }
    int nid = NID_commonName;
    if (type == CERT_NAME_ATTR_TYPE && param) nid = OBJ_txt2nid(param);
    int i = X509_NAME_get_index_by_NID(name, nid, -1);
    if (i < 0 && type == CERT_NAME_SIMPLE_DISPLAY_TYPE) i = count > 0 ? 0 : -1;
    unsigned char *utf8 = NULL;
    if (i >= 0) ASN1_STRING_to_UTF8(&utf8, X509_NAME_ENTRY_get_data(X509_NAME_get_entry(name, i)));
    char *text = strdup(utf8 ? (char *)utf8 : "");
    OPENSSL_free(utf8);
    return text;
}

DWORD CertGetNameString(const CERT_CONTEXT *c, DWORD type, DWORD flags, const void *param, WCHAR *out, DWORD size)
{
    if (!c) { dev_error(ERROR_INVALID_PARAMETER); return 1; }
    X509_NAME *name = flags & CERT_NAME_ISSUER_FLAG ? X509_get_issuer_name(c->x509) : X509_get_subject_name(c->x509);
    char *text = name_text(name, type, param);
    size_t need = strlen(text) * 2 + 1; /* UTF-16 units, at most */
    WCHAR *w = malloc(need * sizeof(WCHAR));
    DWORD n = (DWORD)dev_put_utf16(w, need, text) + 1;
    free(text);
    if (out && size) {
        if (n > size) n = size;
        memcpy(out, w, (n - 1) * sizeof(WCHAR));
        out[n - 1] = 0;
    }
    free(w);
    dev_error(0);
    return n;
}
