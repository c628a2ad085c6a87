/*
 * Models the lease properties response, which holds a properties block of leasing and telemetry
 * settings and a list of per-service policies. It also reads the call-home and sync intervals from
 * those policies. Each helper looks up one service name and falls back to the caller's default
 * when the model, the policy list, the matching entry or its frequency is missing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.Model
{
    public class LeasePropertiesResponseModel
    {
        public LeasePropertiesModel properties { get; set; }
        public IEnumerable<LeasePoliciesModel> policies { get; set; }       
    }

    public class LeasePropertiesModel
    {
        public bool alwaysBypassAuthForCachedResources { get; set; }

        public bool bypassAuthForCachedResources {get;set;}

        public bool deleteResourceLeasesOnLogOff { get; set; }

        public bool resourceLeasingEnabled { get; set; }

        public int resourceLeaseValidityPeriodInDays { get; set; }

        public bool telemetryHeadlessLaunchEnabled { get; set; }

        public int telemetryLaunchShadowDelayMins { get; set; }

        public int telemetryLaunchMinTimeIntervalMins { get; set; }
    }

    public class LeasePoliciesModel
    {
        public LeasePolicyModel policy { get; set; }

        public string serviceName { get; set; }
    }

    public class LeasePolicyModel
    {
        public FrequencyModel  frequency { get; set; }
    }

    public class FrequencyModel
    {
        public int minimumInMinutes { get; set; }
    }

    public static class LeasePropertiesHelper
    {
        private const string leasingService = "leasingservice";
        private const string leasingSyncService = "leasingSyncService";
        public static int GetCallHomeFrequencyInMinutes(LeasePropertiesResponseModel model, int defaultValue)
        {
            if (model?.policies != null) 
            { 
                // Only the first entry whose serviceName matches, ignoring case, is used. If that
                // entry has no policy, the default is returned even when a later entry matches.
                var leasingServicePolicy = model.policies
                    .Where((policy) => !string.IsNullOrEmpty(policy.serviceName) && policy.serviceName.Equals(leasingService, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault()?.policy;
                // Example: an entry named "LeasingService" with minimumInMinutes 30 and a default
                // of 60 returns 30. A present frequency with minimumInMinutes 0 returns 0, not the
                // default.
                return leasingServicePolicy?.frequency?.minimumInMinutes ?? defaultValue;
            }
            return defaultValue;
        }

        public static int GetCLSyncFrequencyInMinutes(LeasePropertiesResponseModel model, int defaultValue)
        {
            if (model?.policies != null)
            {
                var leasingSyncServicePolicy = model.policies
                    .Where((policy) => !string.IsNullOrEmpty(policy.serviceName) && policy.serviceName.Equals(leasingSyncService, StringComparison.OrdinalIgnoreCase))
                    .FirstOrDefault()?.policy;
                return leasingSyncServicePolicy?.frequency?.minimumInMinutes ?? defaultValue;
            }
            return defaultValue;
        }
    }
}
