// Signs on to CAM for a headless browser (phantomjs): args[1] holds the JSON of the sign-on
// (CamDispatchUri, CamNamespace, Username, Password). It posts the user's logon to the CAM
// dispatcher and prints the passport and cookies that CAM hands out, as
// {"passport": ..., "cookies": {...}}; no passport when CAM refuses.
var system = require('system');
var data = JSON.parse(system.args[1]);
var page = require('webpage').create();
var logon = 'h_CAM_action=logonAs'
    + '&CAMNamespace=' + encodeURIComponent(data.CamNamespace || '')
    + '&CAMUsername=' + encodeURIComponent(data.Username || '')
    + '&CAMPassword=' + encodeURIComponent(data.Password || '');
page.open(data.CamDispatchUri, { operation: 'POST', data: logon }, function (status) {
    var result = { passport: null, cookies: {} };
    page.cookies.forEach(function (cookie) {
        result.cookies[cookie.name] = cookie.value;
        if (cookie.name === 'cam_passport')
            result.passport = cookie.value;
    });
    console.log(JSON.stringify(result));
    phantom.exit(result.passport ? 0 : 1);
});
