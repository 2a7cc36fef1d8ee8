/*
 * Contract that reports, as a UTC time, when an advertisement becomes available.
 */
using System;

namespace Client.MainMenu {
    public interface IAdvertisementManager {
        DateTime GetAdAvailableTimeUtc();
    }
}
