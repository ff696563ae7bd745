namespace JalviBex.Mobile.AntiVirus
{


    internal sealed class ResponseFactory
    {
        public static IScanListener Parse(byte[] raw)
        {
            // Subscription result?
            IScanListener info = ActivationResponse.TryParse(raw);
            if (info != null)
                return info;

            info = ActivationRecord.Parse(raw);
            if (info != null)
                return info;

            info = HydiLicense.Parse(raw);
            if (info != null)
                return info;

            info = UpdateMessage.Parse(raw);
            if (info != null)
                return info;

            return null;

        }

        private ResponseFactory()
        {
        }
    }
}
