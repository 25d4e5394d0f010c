namespace RadioXoverNavDrv
{
    using System;

    /// <summary>
    /// this state class keeps the device PCI status
    /// </summary>
    /// <remarks>
    /// Init needs to get the PCI status before the driver starts
    /// </remarks>
    class cPhoneState
    {
        /// <summary>
        /// Starts as not a full BT/audio device, with no connected phone, key off, phone Idle and
        /// call flag Unknown.
        /// </summary>
        private bool bC3_device;
        /// <summary>
        /// Left false until ConfigFromProxi is called, as the constructor does not set it.
        /// </summary>
        private bool isRadioNav;
        /// <summary>
        /// Null means no phone is connected; that is also the starting value.
        /// </summary>
        private String ConnectedPairedPhone;
        private bool vehicleKeyOn;
	    public StatusPhone status;
        public Status1Call flagCall;

        public cPhoneState()
        {
            status = StatusPhone.Idle;
            flagCall = Status1Call.Unknown;
            bC3_device = false;
            ConnectedPairedPhone = null;
            vehicleKeyOn = false;
        }

        /// <summary>
        /// Set on Full BT/Audio device
        /// </summary>
        public void SetDeviceType(bool c3Dev)
        {
            this.bC3_device = c3Dev;
        }

        /// <summary>
        /// Full BT/Audio device
        /// </summary>
        public bool IsC3Device()
        {
            return this.bC3_device;
        }

        /// <summary>
        /// Set configuration from Proxi
        /// </summary>
        public void ConfigFromProxi(bool RadioNav)
        {
            this.isRadioNav      = RadioNav;
       }

        /// <summary>
        /// RadioNav connected
        /// </summary>
        public bool GetRadioDevice()
        {
            return this.isRadioNav;
        }

        /// <summary>
        /// Phone connected
        /// </summary>
        public String ConnectedPhone
        {
            get{
                return this.ConnectedPairedPhone;
            }
            set{
                this.ConnectedPairedPhone = value;
            }
        }

        /// <summary>
        ///  Vehicle ignition key ON
        /// </summary>
        public bool VehicleKeyOn
        {
            get
            {
                return this.vehicleKeyOn;
            }
            set
            {
                this.vehicleKeyOn = value;
            }
        }
    } // class
} // namespace
