/* Stand-in for the device (coredll): the CryptoAPI, handed on to OpenSSL. Hashes MD5 and SHA-1; RC2 session
 * keys derived from a hash (128 bits unless the flags ask for another length, no salt, zero IV, CBC with
 * PKCS#5 padding, as the device's enhanced provider); DSS public keys and signature verification. */
#define OPENSSL_SUPPRESS_DEPRECATED
#include "device.h"
#include <openssl/bn.h>
#include <openssl/dsa.h>
#include <openssl/evp.h>
#include <openssl/rc2.h>
#include <stdlib.h>
#include <string.h>

#define NTE_BAD_DATA 0x80090005u
#define NTE_BAD_LEN 0x80090004u
#define NTE_BAD_ALGID 0x80090008u
#define NTE_BAD_SIGNATURE 0x80090006u
#define NTE_BAD_KEY 0x80090003u

#define CALG_MD5 0x8003
#define CALG_SHA1 0x8004
#define CALG_RC2 0x6602
#define HP_ALGID 1
#define HP_HASHVAL 2
#define HP_HASHSIZE 4

struct hash { DWORD alg; EVP_MD_CTX *ctx; unsigned char value[EVP_MAX_MD_SIZE]; unsigned len; int done; };
struct key { int dss; RC2_KEY rc2; unsigned char iv[8]; DSA *dsa; };

BOOL CryptAcquireContext(uint32_t *provider, const WCHAR *container, const WCHAR *name, DWORD type, DWORD flags)
{
    *provider = (uint32_t)dev_handle_new(H_PROV, (void *)1, NULL);
    dev_error(0);
    return 1;
}

BOOL CryptReleaseContext(uint32_t provider, DWORD flags)
{
    if (!dev_handle_get(provider, H_PROV)) return 0;
    dev_handle_close(provider);
    dev_error(0);
    return 1;
}

static void hash_free(void *obj)
{
    struct hash *h = obj;
    EVP_MD_CTX_free(h->ctx);
    free(h);
}

BOOL CryptCreateHash(uint32_t provider, DWORD alg, uint32_t key, DWORD flags, uint32_t *hash)
{
    if (!dev_handle_get(provider, H_PROV)) return 0;
    const EVP_MD *md = alg == CALG_MD5 ? EVP_md5() : alg == CALG_SHA1 ? EVP_sha1() : NULL;
    if (!md) { dev_error(NTE_BAD_ALGID); return 0; }
    struct hash *h = calloc(1, sizeof *h);
    h->alg = alg;
    h->ctx = EVP_MD_CTX_new();
    EVP_DigestInit_ex(h->ctx, md, NULL);
    *hash = (uint32_t)dev_handle_new(H_HASH, h, hash_free);
    dev_error(0);
    return 1;
}

BOOL CryptHashData(uint32_t hash, const unsigned char *data, DWORD len, DWORD flags)
{
    struct hash *h = dev_handle_get(hash, H_HASH);
    if (!h) return 0;
    if (h->done) { dev_error(NTE_BAD_DATA); return 0; } /* NTE_BAD_HASH_STATE on the device */
    EVP_DigestUpdate(h->ctx, data, len);
    dev_error(0);
    return 1;
}

static void hash_finish(struct hash *h)
{
    if (!h->done) { EVP_DigestFinal_ex(h->ctx, h->value, &h->len); h->done = 1; }
}

BOOL CryptGetHashParam(uint32_t hash, DWORD param, unsigned char *data, DWORD *len, DWORD flags)
{
    struct hash *h = dev_handle_get(hash, H_HASH);
    if (!h) return 0;
    unsigned char word[4];
    const unsigned char *value = word;
    DWORD size = 4;
    if (param == HP_HASHVAL) { hash_finish(h); value = h->value; size = h->len; }
    else if (param == HP_HASHSIZE) { DWORD n = (DWORD)EVP_MD_CTX_get_size(h->ctx); memcpy(word, &n, 4); }
    else if (param == HP_ALGID) memcpy(word, &h->alg, 4);
    else { dev_error(ERROR_INVALID_PARAMETER); return 0; }
    if (data && *len < size) { *len = size; dev_error(ERROR_MORE_DATA); return 0; }
    if (data) memcpy(data, value, size);
    *len = size;
    dev_error(0);
    return 1;
}

BOOL CryptDestroyHash(uint32_t hash)
{
    if (!dev_handle_get(hash, H_HASH)) return 0;
    dev_handle_close(hash);
    dev_error(0);
    return 1;
}

static void key_free(void *obj)
{
    struct key *k = obj;
    DSA_free(k->dsa);
    free(k);
}

BOOL CryptDeriveKey(uint32_t provider, DWORD alg, uint32_t base, DWORD flags, uint32_t *key)
{
    struct hash *h = dev_handle_get(base, H_HASH);
    if (!dev_handle_get(provider, H_PROV) || !h) return 0;
    if (alg != CALG_RC2) { dev_error(NTE_BAD_ALGID); return 0; }
    unsigned bits = flags >> 16 ? flags >> 16 : 128;
    hash_finish(h);
    if (bits % 8 || bits < 40 || bits / 8 > h->len) { dev_error(NTE_BAD_LEN); return 0; }
    struct key *k = calloc(1, sizeof *k);
    RC2_set_key(&k->rc2, (int)(bits / 8), h->value, (int)bits);
    *key = (uint32_t)dev_handle_new(H_KEY, k, key_free);
    dev_error(0);
    return 1;
}

BOOL CryptDecrypt(uint32_t key, uint32_t hash, BOOL final, DWORD flags, unsigned char *data, DWORD *len)
{
    struct key *k = dev_handle_get(key, H_KEY);
    if (!k) return 0;
    if (k->dss || *len % 8) { dev_error(NTE_BAD_DATA); return 0; }
    RC2_cbc_encrypt(data, data, *len, &k->rc2, k->iv, RC2_DECRYPT);
    if (final) {
        memset(k->iv, 0, sizeof k->iv);
        unsigned pad = *len ? data[*len - 1] : 0;
        if (pad < 1 || pad > 8 || pad > *len) { dev_error(NTE_BAD_DATA); return 0; }
        for (unsigned i = 1; i <= pad; i++)
            if (data[*len - i] != pad) { dev_error(NTE_BAD_DATA); return 0; }
        *len -= pad;
    }
    dev_error(0);
    return 1;
}

BOOL CryptEncrypt(uint32_t key, uint32_t hash, BOOL final, DWORD flags, unsigned char *data, DWORD *len, DWORD size)
{
    struct key *k = dev_handle_get(key, H_KEY);
    if (!k) return 0;
    DWORD pad = final ? 8 - *len % 8 : 0, total = *len + pad;
    if (k->dss || (!final && *len % 8)) { dev_error(NTE_BAD_DATA); return 0; }
    if (!data || size < total) { *len = total; dev_error(data ? ERROR_MORE_DATA : 0); return data == NULL; }
    memset(data + *len, (int)pad, pad);
    RC2_cbc_encrypt(data, data, total, &k->rc2, k->iv, RC2_ENCRYPT);
    if (final) memset(k->iv, 0, sizeof k->iv);
    *len = total;
    dev_error(0);
    return 1;
}

BOOL CryptDestroyKey(uint32_t key)
{
    if (!dev_handle_get(key, H_KEY)) return 0;
    dev_handle_close(key);
    dev_error(0);
    return 1;
}

/* A DSS PUBLICKEYBLOB: BLOBHEADER (8), DSSPUBKEY {magic "DSS1", bit length} (8), then p, q (20), g, y and
 * DSSSEED (24), the numbers little-endian. */
BOOL CryptImportKey(uintptr_t provider, const unsigned char *blob, DWORD len, uintptr_t pubKey, DWORD flags,
                    uintptr_t *key)
{
    if (!dev_handle_get(provider, H_PROV)) return 0;
    DWORD bits = 0;
    if (len >= 16) memcpy(&bits, blob + 12, 4);
    DWORD n = bits / 8;
    if (len < 16 || blob[0] != 6 || memcmp(blob + 8, "DSS1", 4) || len < 16 + 3 * n + 20) {
        dev_error(NTE_BAD_DATA);
        return 0;
    }
    const unsigned char *p = blob + 16;
    struct key *k = calloc(1, sizeof *k);
    k->dss = 1;
    k->dsa = DSA_new();
    DSA_set0_pqg(k->dsa, BN_lebin2bn(p, (int)n, NULL), BN_lebin2bn(p + n, 20, NULL), BN_lebin2bn(p + n + 20, (int)n, NULL));
    DSA_set0_key(k->dsa, BN_lebin2bn(p + 2 * n + 20, (int)n, NULL), NULL);
    *key = dev_handle_new(H_KEY, k, key_free);
    dev_error(0);
    return 1;
}

/* A DSS signature is r then s, 20 bytes each, little-endian. */
BOOL CryptVerifySignature(uintptr_t hash, const unsigned char *signature, DWORD len, uintptr_t key,
                          const WCHAR *description, DWORD flags)
{
    struct hash *h = dev_handle_get(hash, H_HASH);
    struct key *k = h ? dev_handle_get(key, H_KEY) : NULL;
    if (!h || !k) return 0;
    if (!k->dss || len != 40) { dev_error(NTE_BAD_SIGNATURE); return 0; }
    hash_finish(h);
    DSA_SIG *sig = DSA_SIG_new();
    DSA_SIG_set0(sig, BN_lebin2bn(signature, 20, NULL), BN_lebin2bn(signature + 20, 20, NULL));
    int ok = DSA_do_verify(h->value, (int)h->len, sig, k->dsa) == 1;
    DSA_SIG_free(sig);
    dev_error(ok ? 0 : NTE_BAD_SIGNATURE);
    return ok;
}
