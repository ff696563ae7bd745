/* Stand-in for the device's crypt32.dll: certificate calls over OpenSSL. (Functions follow.) */
