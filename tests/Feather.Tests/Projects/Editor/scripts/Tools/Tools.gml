#macro MAX_HP 100
/// @description Adds two numbers.
/// @param {Real} _a The first number
/// @param {Real} _b The second number
/// @returns {Real}
function add_numbers(_a, _b) {
    return _a + _b;
}
var _p = { a: 1, b: "two", c: 3 };
var BadName = add_numbers(1, MAX_HP);
missing_fn(c_red, #ff8000, make_colour_rgb(255, 128, 0), make_colour_hsv(_p, 0, 0));
show_debug_message([spr_hero, snd_jump, fnt_main, obj_hero, sh_glow, pth_walk, room_width]);
enum FRUIT { APPLE }
function Point() constructor {}
