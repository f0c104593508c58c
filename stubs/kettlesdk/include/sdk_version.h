/* Stand-in for the Kettle SDK's version header: only the line that GetKettleSDKVersion reads. */
#define SCE_ORBIS_SDK_VERSION (0x05008001u)
