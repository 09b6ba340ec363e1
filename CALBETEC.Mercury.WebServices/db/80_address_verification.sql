SET search_path TO calbetec;

-- Address verification settings (group 3). CentrusDatasetPath is the folder of the GeoStan
-- stand-in's data; scripts/start sets it to stubs/Geostan/data. The stand-ins ignore the licence
-- password, which must only be non-zero.
INSERT INTO CONFIG_SETTING VALUES
    (3, 'CentrusDatasetPath', '0'),
    (3, 'CentrusLicensePassword', '1'),
    (3, 'AutoAddressVerification', '0'),
    (3, 'DefaultAddressCountry', 'USA');
